/*
 * Makes the attached camera's orthographic size half the screen height, so one world unit spans
 * one pixel.
 */
using UnityEngine;

public class InitCamera : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Camera _camera = GetComponent<Camera>();
		_camera.orthographicSize = Screen.height/2;
		_camera.transparencySortMode = TransparencySortMode.Orthographic;
	}
}
