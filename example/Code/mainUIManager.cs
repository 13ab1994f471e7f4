/*
 * The main window's manager, as the game's code assembly hands it in: UIController looks it up by the
 * window's name (ui_win_main gives mainUIManager) through CodeHelper.
 */
using UnityEngine;

public class mainUIManager : UIManager
{
    public override void ShowUI()
    {
        base.ShowUI();
        Debug.Log("main window shown: " + gameObject.name);
    }
}
