/*
 * Sets global render state once at startup and keeps paired shader keywords and global shader
 * floats in step with their fields. Awake applies show quality, caps the frame rate at 30, resets
 * every keyword pair and caches config values for battle setup. ShowMode later switches between
 * the show and battle Unity quality levels through QualityManager.
 */
using UnityEngine;


public class InitBehaviour : SingletonBehaviour<InitBehaviour> 
{
	private float intensity = 0;
	private float exposeFactor = 0;
	private float fixedDeltaTime;
	private bool showMode = false;
	private bool highlight = false;
	private bool overexpose = false;
	private bool lightmapOn = false;
	
	private int preCacheEnemyBossCnt;
	private int preCacheEnemySoldierCnt;
	private bool needSaveMem;
	private float batMusicVolume;

	protected override void Awake ()
	{
		base.Awake ();

		// This first use of QualityManager also runs its static constructor, which loads or
		// detects the graphics level before InitShader reads NoLightmap.
		QualityManager.SetShowQuality ();
		// The startup value is kept so code that changes fixedDeltaTime can restore it through
		// InitFixedDeltaTime.
		fixedDeltaTime = Time.fixedDeltaTime;
		
		Application.targetFrameRate = 30;

		InitShader ();

		var dict = ResourceManager.instance.LoadConfig();
		
		preCacheEnemyBossCnt = (int)dict["PreCacheBossCnt"];
		preCacheEnemySoldierCnt = (int)dict["PreCacheCnt"];

		var minSize = (int)dict["minClearMemSize"];
		// systemMemorySize is in megabytes, so minClearMemSize is compared in megabytes.
		needSaveMem = SystemInfo.systemMemorySize < minSize;

		var batVolume = (double)dict["battleMusicVolume"];
		batMusicVolume = (float)batVolume;
	}
	
	private void InitShader ()
	{
		LightmapOn = !QualityManager.NoLightmap;
		
		// Fields and keywords are set directly here. The Overexpose and Highlight setters do
		// nothing when the value is unchanged, and both fields already start false.
		overexpose = false;
		Shader.DisableKeyword ("OVEREXPOSE_ON");
		Shader.EnableKeyword ("OVEREXPOSE_OFF");

		showMode = false;
		Shader.DisableKeyword ("SHOWMODE_ON");
		Shader.EnableKeyword ("SHOWMODE_OFF");

		highlight = false;
		Shader.DisableKeyword ("HIGHLIGHT_ON");
		Shader.EnableKeyword ("HIGHLIGHT_OFF");

		// Both values start at 0, so assigning 1 passes the change check and pushes _Intensity and
		// _Expose to the shaders.
		Intensity = 1;
		ExposeFactor = 1f;
	}

	/// <summary>
	/// Unlike Overexpose and Highlight, this setter and ShowMode's push keywords on every
	/// assignment, even when the value is the same.
	/// </summary>
	public bool LightmapOn {
		get {
			return lightmapOn;
		}
		set {
			lightmapOn = value;
			if (value) {
				Shader.EnableKeyword ("LM_ON");
				Shader.DisableKeyword ("LM_OFF");
			} else {
				Shader.EnableKeyword ("LM_OFF");
				Shader.DisableKeyword ("LM_ON");
			}
		}
	}

	public bool Overexpose {
		get {
			return overexpose;
		}
		set {
			// Each ON keyword is switched together with its OFF partner, so exactly one of the
			// pair is enabled.
			if (overexpose != value) {
				overexpose = value;

				if (overexpose) {
					Shader.EnableKeyword ("OVEREXPOSE_ON");
					Shader.DisableKeyword ("OVEREXPOSE_OFF");
				} else {
					Shader.DisableKeyword ("OVEREXPOSE_ON");
					Shader.EnableKeyword ("OVEREXPOSE_OFF");
				}
			}
		}
	}
	
	public float Intensity {
		get {
			return intensity;
		}
		set {
			if (intensity != value) {
				intensity = value;
				Shader.SetGlobalFloat ("_Intensity", intensity);
			}
		}
	}
	public float ExposeFactor {
		get {
			return exposeFactor;
		}
		set {
			if (exposeFactor != value) {
				exposeFactor = value;
				Shader.SetGlobalFloat ("_Expose", exposeFactor);
			}
		}
	}
	
	public bool Highlight {
		get {
			return highlight;
		}
		set {
			if (highlight != value) {
				highlight = value;
				if (value) {
					Shader.EnableKeyword ("HIGHLIGHT_ON");
					Shader.DisableKeyword ("HIGHLIGHT_OFF");
				} else {
					Shader.DisableKeyword ("HIGHLIGHT_ON");
					Shader.EnableKeyword ("HIGHLIGHT_OFF");
				}
			}
		}
	}

	public bool ShowMode {
		get {
			return showMode;
		}
		set {
			showMode = value;
			if (value) {
				Shader.EnableKeyword ("SHOWMODE_ON");
				Shader.DisableKeyword ("SHOWMODE_OFF");
				QualityManager.SetShowQuality();
			} else {
				Shader.DisableKeyword ("SHOWMODE_ON");
				Shader.EnableKeyword ("SHOWMODE_OFF");
				QualityManager.SetBattleQuality();
			}
		}
	}

	public float InitFixedDeltaTime {
		get {
			return fixedDeltaTime;
		}
	}

	public bool NeedSaveMem {
		get {
			return needSaveMem;
		}
	}

	public float BatMusicVolume {
		get {
			return batMusicVolume;
		}
	}

	public int PreCacheEnemySoldierCnt {
		get {
			return preCacheEnemySoldierCnt;
		}
	}

	public int PreCacheEnemyBossCnt {
		get {
			return preCacheEnemyBossCnt;
		}
	}

}
