/*
 * Scales the splash screen from its 960x640 design to the device, hides the slider and alert, then
 * loads the Game scene on the first frame.
 */
using UnityEngine;

public class LogoScript : MonoBehaviour {

    public UISprite background;
	public UISlider slider;
	public GameObject alert;
	
	public float DesignWidth = 960f;
	public float DesignHeight = 640f;
	
	private float scale = 1.0f;
	private float xscale = 1.0f;
	private float yscale = 1.0f;
	
	private void Init()
	{
		// E.g. 1920x1080 gives xscale 2 and yscale 1.6875, so scale takes the smaller, 1.6875, and
		// the whole layout fits on screen.
		xscale = Screen.width / DesignWidth;
		yscale = Screen.height/ DesignHeight;
		scale = Mathf.Min(xscale,yscale);
	}
	
	void Awake(){
        slider.gameObject.SetActive(false);
		alert.SetActive(false);
		this.Init();
		transform.localScale = new Vector3(scale,scale,scale);
		float maxScale = Mathf.Max(xscale,yscale);
		// Scaling by max over min inside the parent gives the background a net scale of 2,
		// covering both axes.
		background.gameObject.transform.localScale = new Vector3(maxScale/ scale,maxScale/ scale,1f);
	}

	private bool isLoadScene;
	void Update()
	{
		// The flag makes LoadLevel run once rather than every frame while loading.
		if(!isLoadScene)
		{
			isLoadScene = true;
			Application.LoadLevel("Game");
		}
	}
}
