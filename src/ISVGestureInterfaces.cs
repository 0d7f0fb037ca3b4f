/*
 * Declares the phase and state enums for gestures, finger motion and hover, plus a listener whose
 * HandleGesture returns a bool per event.
 */
using UnityEngine;

public enum ContinuousGesturePhase
{
	None,
	Started,
	Updated,
	Ended,
}

public enum FingerMotionPhase
{
	None,
	Started,
	Updated,
	Ended,
}
public enum FingerHoverPhase
{
	None,
	Enter,
	Exit,
}
public enum GesturePhase
{
	None,
	Begin,
	InProgress,
	End,
	Instant,
}

public enum HoverPhase
{
	None,
	Enter,
	Exit,
}

public enum GestureResetMode
{	
	Default,
	
	NextFrame,
	
	EndOfTouchSequence,
}

public enum GestureRecognitionState
{
	Ready,
	
	Started,
	
	InProgress,
	
	Failed,
	
	Ended,
	/// <summary>
	/// Recognized shares Ended's value, so the two compare equal and cannot be told apart.
	/// </summary>
	Recognized = Ended,
}

public interface IGestureListener
{
	bool HandleGesture( SVGestureEvent gesture );
}
