/*
 * On Awake, creates a new GameObject named codeHelper and adds a CodeHelper component to it.
 */
using UnityEngine;
using System.Security.Cryptography;

public class InitCode : MonoBehaviour
{
	
	void Awake ()
	{
		GameObject objCodeHelper = new GameObject ("codeHelper");
		objCodeHelper.AddComponent<CodeHelper> ();
	}
	
}
