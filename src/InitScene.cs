/*
 * The start, which InitManager finds through CodeHelper and calls by reflection. Init adds the managers
 * the scripts use as singletons, assigns the SysDelegate and CoreDelegate hooks they call, connects to
 * the server and runs the update check, which ends in InitManager.afterUpdate. afterUpdate loads the
 * sounds and shows InitManager.mainWindow through UIController; ClearStatus clears what the shell keeps
 * per session.
 * The dialogs' windows belong to the code assembly: until it brings them, a dialog is logged and
 * answered with its confirm button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InitScene
{
	static bool loadingShown;

	void Init(GameObject root)
	{
		root.AddComponent<ReachWrapper>();
		root.AddComponent<XqPushWrapper>();
		root.AddComponent<ObjectCache>();
		root.AddComponent<HttpBehaviour>();
		root.AddComponent<DownloadManager>();
		root.AddComponent<AudioManager>();
		root.AddComponent<FXManager>();

		SysDelegate.loadResRoot = ResourceManager.instance.LoadResRoot;
		SysDelegate.getLocalStr = key => Localization.instance.Get(key);
		SysDelegate.wwwGet = WWWAdapter.Get;
		SysDelegate.wwwPost = WWWAdapter.Post;
		SysDelegate.playUISound = AudioManager.instance.PlayUI;
		SysDelegate.playLocalFx = FXManager.instance.PlayLocal;
		SysDelegate.clearStatus = InitManager.instance.ClearStatus;
		SysDelegate.showLoading = () => loadingShown = true;
		SysDelegate.hideLoading = () => loadingShown = false;
		SysDelegate.isLoadShow = () => loadingShown;
		SysDelegate.showLoadCollider = () => { };
		SysDelegate.hideLoadCollider = () => { };
		SysDelegate.showShadow = (before3D, depth) => { };
		SysDelegate.hideShadow = () => { };
		SysDelegate.hasTopWindow = () => false;
		SysDelegate.clearAtlas = () => { };
		SysDelegate.showAlertView = (title, content, cancelTitle, onCancel, sureTitle, onSure, is3DFX) => Answer(title, content, sureTitle, onSure);
		SysDelegate.showBuyCountAlertView = (title, content, cost, cancelTitle, onCancel, sureTitle, onSure, is3DFX, icon) => Answer(title, content, sureTitle, onSure);
		SysDelegate.showWarning = (title, content, sureTitle, onSure, is3DFX) => Answer(title, content, sureTitle, onSure);
		CoreDelegate.playSceneSoldierAni = PlaySceneSoldierAni;

		HttpBehaviour.instance.serverURL = (string)ResourceManager.instance.LoadConfig()["LoginURL"];
		HttpBehaviour.instance.ConnectServer((error, config) => {
			if (error != null) {
				Debug.LogError("cannot connect to " + HttpBehaviour.instance.serverURL + ": " + error);
				return;
			}
			Debug.Log("server connected, notice: " + config.notice);
			UpdateState? shown = null;
			DownloadManager.instance.RequireResource((state, done, total) => {
				if (state != shown)
					Debug.Log("update: " + state);
				shown = state;
			}, err => Debug.LogError("update failed: " + err),
			InitManager.instance.afterUpdate,
			url => Application.OpenURL(url));
		});
	}

	static void Answer(string title, string content, string sureTitle, Action onSure)
	{
		Debug.Log("dialog: " + title + ": " + content + " [" + sureTitle + "]");
		if (onSure != null)
			onSure();
	}

	// Every Animation under the object whose name begins with a record's modName idles in a loop and,
	// after a random idle time in the record's range, plays its win clip once, again and again.
	static void PlaySceneSoldierAni(GameObject go, List<SceneSoldierAniRec> ssList)
	{
		MonoBehaviour owner = go.GetComponent<SceneSoldierAni>();
		Animation[] animations = go.GetComponentsInChildren<Animation>(true);
		foreach (SceneSoldierAniRec rec in ssList)
			foreach (Animation ani in animations)
				if (ani.gameObject.name.StartsWith(rec.modName))
					owner.StartCoroutine(IdleAndWin(ani, rec));
	}

	static IEnumerator IdleAndWin(Animation ani, SceneSoldierAniRec rec)
	{
		ani[rec.idleAniName].wrapMode = WrapMode.Loop;
		ani[rec.winAniName].wrapMode = WrapMode.Once;
		while (ani != null)
		{
			ani.Play(rec.idleAniName);
			yield return new WaitForSeconds(UnityEngine.Random.Range(rec.minIdleSec, rec.maxIdleSec));
			ani.Play(rec.winAniName);
			yield return new WaitForSeconds(ani[rec.winAniName].length);
		}
	}

	void afterUpdate(GameObject root, bool updated, bool updateCode)
	{
		Debug.Log("update checked: " + (updated ? "updated" : "up to date"));
		ScaleManager.instance.Init();
		AudioManager.instance.InitAudios(() => {
			UIController.instance.MainWindow = root.GetComponent<InitManager>().mainWindow;
			UIController.instance.enabled = true;
		});
	}

	void ClearStatus(GameObject root)
	{
		ButtonList.Clear();
		FXManager.instance.HaltAll();
		LocalPlayerData.CurrentZoneName = string.Empty;
	}
}
