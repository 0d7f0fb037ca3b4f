/*
 * Plays a sound when the gesture matching selectedGesture reaches OnTouch, either 2D or tied to
 * this object. It can wait a delay first and repeat with fixed or random gaps. Each trigger starts
 * a coroutine, and OnTouch always returns false, so the touch is never consumed.
 */
using System.Collections;
using UnityEngine;

public class PlaySoundOnGesture : SVTouchBehavior {

	public enum GestureOptions {
		OnTap,
		OnFingerDown,
		OnFingerRelease,
		OnFingerDrag,
		OnPinch,
	};
	
	public GestureOptions selectedGesture;
	
	public string soundId = string.Empty;
	public bool is3D = false;
	public float playAfterDelay = 0.0f;
	public bool isLooping = false;
	//delay between loops
	public float loopingDelay = 0.0f;
	public int maxLoopCount = -1; //-1 means not limited
	public bool randomizeLoopDelay;
	public float minLoopDelay = 0.0f;
	public float maxLoopDelay = 1.5f;
	
	public float currentLoopDelay;
	
	private IEnumerator delayCoroutine;
	
	public override bool OnTouch (SVGestureEvent gesture)
	{
		if(gesture is SVTapEvent && selectedGesture == GestureOptions.OnTap){
			StartGestureSound();
		}else if(gesture is SVFingerUpEvent && selectedGesture == GestureOptions.OnFingerRelease) {
			StartGestureSound();
		}else if(gesture is SVFingerDownEvent && selectedGesture == GestureOptions.OnFingerDown) {
			StartGestureSound();
		}else if(gesture is SVDragEvent && selectedGesture == GestureOptions.OnFingerDrag) {
			StartGestureSound();
		}else if(gesture is SVPinchEvent && selectedGesture == GestureOptions.OnPinch) {
			StartGestureSound();
		}
		return false;
	}
	
	void StartGestureSound(){
		// Only an unlimited loop is stopped before restarting; otherwise earlier sequences keep
		// playing alongside the new one.
		if(delayCoroutine != null && isLooping && maxLoopCount == -1)
			StopCoroutine(delayCoroutine);
		delayCoroutine = OnEnableTimerEnumerator();
		StartCoroutine(delayCoroutine);
	}
	
	void OnDisable()
	{
		// Only the most recently started sequence is stopped here.
		if(delayCoroutine != null)
			StopCoroutine(delayCoroutine);
	}
	
	private IEnumerator OnEnableTimerEnumerator()
	{
		//delay before starting the sound
		yield return new WaitForSeconds(playAfterDelay);
		
		//trigger sound
		TriggerSound();
		
		// The sound plays 1 + maxLoopCount times: a count of 2 gives three sounds, 0 gives just
		// the first, and -1 never ends.
		if(isLooping)
		{
			//one time trigger sound plus number of loops
			for(int loopCounter = 0; maxLoopCount == -1 || loopCounter < maxLoopCount; loopCounter++)
			{
				float calculatedLoopDelay = GetLoopDelay();
				
				//loop sound
				yield return new WaitForSeconds(calculatedLoopDelay);
				
				//trigger sound
				TriggerSound();
			}
		}
	}
	
	private float GetLoopDelay()
	{
		float calculatedLoopDelay = 0;
		
		if(randomizeLoopDelay)
		{
			// A random gap is drawn fresh before each repeat and is also stored in
			// currentLoopDelay.
			calculatedLoopDelay = Random.Range(minLoopDelay, maxLoopDelay);
			calculatedLoopDelay = (calculatedLoopDelay * 100) / 100f;
		}
		else
		{
			calculatedLoopDelay = loopingDelay;
		}
		
		currentLoopDelay = calculatedLoopDelay;
		return calculatedLoopDelay;
	}
	
	private void TriggerSound()
	{
		// 3D sounds are raised with this object attached; 2D sounds are raised by id only.
		if(is3D)
		{
			SVEngineNotifications.Raise3DSound(soundId, gameObject);
		}
		else
		{
			SVEngineNotifications.RaiseSound(soundId);	
		}
	}	
	
}
