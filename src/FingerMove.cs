/*
 * Turns an NGUI press, drag and release into a left or right swipe callback by summing horizontal
 * drag deltas from press to release.
 */
using UnityEngine;
using System;

public class FingerMove : MonoBehaviour {

	private bool isTouch;
	private float deltaX;
	public Action onSlideLeft;
	public Action onSlideRight;
	void OnDrag(Vector2 delta){	
		if(isTouch)
			deltaX = deltaX + delta.x;
	}
	
	void OnPress(bool isPressed){
		if(isPressed){
			isTouch = true;
			deltaX = 0;
		}
		else{
			// Only a net drag beyond 10 units fires; e.g. deltas -6 and -7 sum to -13 and call
			// onSlideLeft, while a net 8 fires nothing.
			if(deltaX < -10){
				if(onSlideLeft != null){
					onSlideLeft();				
				}else
				{
					Debug.LogWarning("slide left not implement");
				}
			}
			else if(deltaX > 10){
				if(onSlideRight != null)
				{
					onSlideRight();
				}else
				{
					Debug.LogWarning("slide right not implement");
				}			
			}
			isTouch = false;
			deltaX = 0;
		}
	}
}
