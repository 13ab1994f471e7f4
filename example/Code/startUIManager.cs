/*
 * The start window's manager, as the game's code assembly hands it in: when the session expires,
 * UIController goes back to ui_win_start and looks up startUIManager through CodeHelper.
 */
using UnityEngine;

public class startUIManager : UIManager
{
    public override void ShowUI()
    {
        base.ShowUI();
        Debug.Log("start window shown: " + gameObject.name);
    }
}
