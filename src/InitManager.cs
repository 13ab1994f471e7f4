/*
 * Forwards startup, status clearing and post-update steps to an InitScene type obtained from
 * CodeHelper at runtime, calling its methods by reflection with this GameObject as the first
 * argument. Each call builds a fresh InitScene instance, so that object keeps no state between
 * calls. afterUpdate refreshes resources, localization and, if asked, code before it resolves
 * InitScene.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Reflection;
using System;

public class InitManager : SingletonBehaviour<InitManager>
{
	public string mainWindow;

	private static Assembly GetAssembly(Type type)
	{
		return type.Assembly;
	}

	protected override void Awake ()
	{
		base.Awake();

		Type type = CodeHelper.instance.GetType("InitScene");
		object instance = Activator.CreateInstance(type);
		// Public and non-public instance flags with IgnoreCase find Init whatever its visibility
		// or casing; if none exists, method is null and Invoke throws.
		MethodInfo method = type.GetMethod("Init", BindingFlags.IgnoreCase | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
		method.Invoke(instance, new object[]{
			gameObject
		});
		// Landscape is forced during Awake; Start then allows auto-rotation limited to the two
		// landscape sides.
		Screen.orientation = ScreenOrientation.Landscape;		
	}

	void Start ()
	{
		Screen.orientation = ScreenOrientation.AutoRotation;
		Screen.autorotateToLandscapeLeft = true;
		Screen.autorotateToLandscapeRight = true;
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false;
	}

	public void ClearStatus ()
	{
		Type type = CodeHelper.instance.GetType("InitScene");
		object instance = Activator.CreateInstance(type);
		MethodInfo method = type.GetMethod("ClearStatus", BindingFlags.IgnoreCase | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
		method.Invoke(instance, new object[]{
			gameObject
		});
	}

	public void afterUpdate (bool updated, bool updateCode)
	{
		if (updated) {
			ResourceManager.instance.Refresh ();
			Localization.instance.Refresh();
			// updateCode matters only when updated is true, yet the InitScene call below always
			// runs and receives both flags.
			if(updateCode){
				CodeHelper.instance.Refresh();
			}
		}

		Type type = CodeHelper.instance.GetType("InitScene");
		object instance = Activator.CreateInstance(type);
		MethodInfo method = type.GetMethod("afterUpdate", BindingFlags.IgnoreCase | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
		method.Invoke(instance, new object[]{
			gameObject,
			updated,
			updateCode
		});
	}
}
