/*
 * Picks one graphics level, loads its per-effect flags from the graphicMatrix table and maps it to
 * Unity quality levels for show and battle scenes. The static constructor runs on first use and
 * reads the saved QualityLevel. If none is saved, it guesses a level from the device and creates
 * an FPS detector. DetectOnUpdate then uses that detector during battles to step the level down
 * while the frame rate stays at or below the target. ClearDetectState averages the result, saves
 * it and drops the detector, so detection happens only on that first run.
 */
using UnityEngine;
using LocalUtils;

public static class QualityManager
{

	/// <summary>
	/// Start records a time, Wait lets DETECT_WAIT_SEC pass, Compute samples frames, and Detected
	/// stops all work until ClearDetectState resets it.
	/// </summary>
	private enum DetectState {Start, Wait, Compute, Detected}
	private const int DETECT_TOTAL_BAT_CNT = 1;
	private static float DETECT_WAIT_SEC;
	private static float DETECT_COUNT_SEC;
	private static float DETECT_TARGET_FPS;
	private static DetectState detectState;
	private static float timeFlag;


	private static int gLevel = 0;

	private static PausableFPSDetector fps = null;
	/// <summary>
	/// The count and the sum collect the level found in each battle so ClearDetectState can average
	/// them. defGLevel is the device guess used as a fallback.
	/// </summary>
	private static int detectedBattleCnt = 0;
	private static int detectedSumGLevel = 0;
	private static int defGLevel = 0;

	private static int maxGraphicLevel = 0;
	private static bool hitFx;
	private static bool soulFx;
	private static bool starFx;
	private static bool weaponFx;
	private static bool hudText;
	private static bool waterFx;
	private static bool fogFx;
	private static bool actorShadow;
	private static bool actorRenderQueue;
	private static bool fullQiFx;
	private static bool hasLightmap;

	static QualityManager()
	{
		var dict = ResourceManager.instance.LoadConfig();

		maxGraphicLevel = (int)dict["maxGraphicLevel"];

		DETECT_WAIT_SEC = (int)dict["waitSec"];
		DETECT_COUNT_SEC = (int)dict["countSec"];
		DETECT_TARGET_FPS = (int)dict["targetFPS"];


		// -1 means no level is saved. LocalPrefs also returns -1 when the check code does not
		// match, so an edited value starts detection again.
		gLevel = LocalPrefs.GetInt("QualityLevel", -1);

		if (gLevel == -1) {
			fps = new PausableFPSDetector();
			defGLevel = ComputeDefaultGLevel();
			gLevel = defGLevel;
		} else {
			Debug.Log("loaded gLevel = " + gLevel);
		}
		Shader.WarmupAllShaders();


		// The flags are loaded only after gLevel is final, and this call also sets the fog shader
		// keywords.
		ReloadQualityVars(gLevel);
	}


	public static bool NoLightmap {get{return !hasLightmap;} }
	public static bool ActorRenderQueue {get{return actorRenderQueue;} }
	public static bool HitFx {get{return hitFx;} }
	public static bool SoulFx {get{return soulFx;} }
	public static bool StarFx {get{return starFx;} }
	public static bool WeaponFx {get{return weaponFx;} }
	public static bool HudText {get{return hudText;} }
	public static bool WaterFx {get{return waterFx;} }
	public static bool FogFx {get{return fogFx;} }
	public static bool ActorShadow {get{return actorShadow;} }
	public static bool FullQiFx {get{return fullQiFx;} }
	public static int GLevel {get{return gLevel;} }

	private static void ReloadQualityVars(int gLevel)
	{
		IResTable graphicMatrixTable = ResTableContainer.GetTable ("graphicMatrix");

		// There is one row per level, keyed by the level as text. Columns 0 to 9 must exist.
		// Column 10 decides lightmaps when present; otherwise hasLightmap keeps its previous
		// value, false at start.
		string[] rows = graphicMatrixTable.GetRowAll (gLevel.ToString ());
		hitFx = rows [0].TryParse (0) > 0;
		soulFx = rows [1].TryParse (0) > 0;
		starFx = rows [2].TryParse (0) > 0;
		weaponFx = rows [3].TryParse (0) > 0;
		hudText = rows [4].TryParse (0) > 0;
		waterFx = rows [5].TryParse (0) > 0;
		fogFx = rows [6].TryParse (0) > 0;
		actorShadow = rows [7].TryParse (0) > 0;
		actorRenderQueue = rows [8].TryParse (0) > 0;
		fullQiFx = rows [9].TryParse (0) > 0;
		if (rows.Length > 10)
			hasLightmap = rows [10].TryParse (0) > 0;
		ResetFog ();
	}

	private static int ComputeDefaultGLevel ()
	{
		int level;
		if (Application.platform == RuntimePlatform.OSXEditor ||
		    Application.platform == RuntimePlatform.WindowsEditor) 
		{
			level = maxGraphicLevel;
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			level = maxGraphicLevel;
		}
		else
		{
			var res = Screen.currentResolution;
			float resMS = res.width*res.height*0.000001f;
			// This is fill rate per megapixel of screen. A 1920x1080 screen is about 2.07
			// megapixels, so a fill rate of 5000 gives about 2411, which is above 2000 and selects
			// the top level.
			float pixFillMS = SystemInfo.graphicsPixelFillrate/resMS;
			
			if (pixFillMS>2000 || (SystemInfo.processorCount>=4 && SystemInfo.systemMemorySize>1500) )
			{
				level = maxGraphicLevel;
			}
			else
			{
				level = Mathf.Max(0, maxGraphicLevel-1);
			}
		}
		Debug.Log("SystemInfo = " + SystemInfo.graphicsDeviceName + "," + SystemInfo.graphicsPixelFillrate + ","
			+ SystemInfo.graphicsMemorySize + "," + SystemInfo.processorCount + ","
			+ SystemInfo.systemMemorySize + "," + level);
		return level;
	}

	private static void ResetBattleGraphicLevel (int gLevel)
	{
		ReloadQualityVars(gLevel);
		SetBattleQuality ();
	}

	private static void ResetFog()
	{
		if (!FogFx) {
			Shader.EnableKeyword ("FOG_OFF");
			Shader.DisableKeyword("FOG_ON");
		} else {
			Shader.EnableKeyword ("FOG_ON");
			Shader.DisableKeyword("FOG_OFF");
		}
	}

	public static void DetectOnUpdate ()
	{
		// fps stays null whenever a saved level was loaded, so those devices never run detection.
		if (fps == null || detectState == DetectState.Detected) {
			return;
		}

		switch (detectState) {
		case DetectState.Start:
			timeFlag = Time.realtimeSinceStartup;
			detectState = DetectState.Wait;
			break;
		case DetectState.Wait:
			float t = Time.realtimeSinceStartup; 
			if (t - timeFlag > DETECT_WAIT_SEC) {
				timeFlag = t;
				detectState = DetectState.Compute;
			}
			break;
		case DetectState.Compute:
			fps.Update ();
			t = Time.realtimeSinceStartup; 
			// Nothing is decided until fps reports more than DETECT_COUNT_SEC of accumulated time;
			// until then it keeps sampling.
			if (fps.AccSec > DETECT_COUNT_SEC) {
				if (fps.FPS > DETECT_TARGET_FPS) {
					detectState = DetectState.Detected;
				} else if (gLevel > 0) {
					// Example: at level 3 with FPS at or under target, the level drops to 2 and
					// the flags reload. Detection then restarts from Start, so the wait repeats
					// before sampling the new level. At level 0 it stops.
					--gLevel;
					Debug.Log("dec gLevel " + gLevel + "," + fps.FPS);
					ResetBattleGraphicLevel (gLevel);
					detectState = gLevel > 0 ? DetectState.Start : DetectState.Detected;
					fps.Clear ();
				} else {
					detectState = DetectState.Detected;
				}

				if (detectState == DetectState.Detected) {
					Debug.Log ("gLevel detected " + gLevel + "," + fps.FPS);
					++detectedBattleCnt;
					detectedSumGLevel += gLevel;
				}
			}
			break;
		default:
			detectState = DetectState.Detected;
			break;
		}
	}

	public static void ClearDetectState()
	{
		if (fps != null) {
			// With a threshold of 1, one finished detection is enough. For example, a sum of 5
			// over 2 battles gives 2.5, which Mathf.RoundToInt rounds to the even value 2.
			if (detectedBattleCnt >= DETECT_TOTAL_BAT_CNT) {
				float averageGLevel = detectedSumGLevel / (float)detectedBattleCnt;

				gLevel = Mathf.RoundToInt (averageGLevel);

				ResetBattleGraphicLevel (gLevel);

				UnityEngine.Debug.Log ("final gLevel = " + gLevel);
				fps = null;
				detectState = DetectState.Detected;
				LocalPrefs.SetInt ("QualityLevel", gLevel);
			} else {
				fps.Clear ();
				gLevel = defGLevel;
				ResetBattleGraphicLevel (gLevel);
				detectState = DetectState.Start;
			}
		}
	}

	public static void SetBattleQuality()
	{
		// In battle, levels 0 and 1 share Unity quality 0 and higher levels use 1. The false
		// argument keeps Unity from applying expensive changes such as anti-aliasing.
		if (gLevel <= 1) {
			QualitySettings.SetQualityLevel (0, false);
		} else {
			QualitySettings.SetQualityLevel (1, false);
		}
	}

	public static void SetShowQuality()
	{

		if (gLevel == 0) {
			QualitySettings.SetQualityLevel (2, false);
		} else {
			QualitySettings.SetQualityLevel (3, false);
		}
	}



}
