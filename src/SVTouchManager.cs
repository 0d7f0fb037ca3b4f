using System;
using UnityEngine;

/// <summary>
/// Turns the gestures recognized from the fingers (tap, long press, one- and two-finger drag,
/// pinch, twist, finger down and up) into game gesture events and hands them to the current game
/// state. A gesture on the UI stays with the UI while guiTouchSwallow is set; UIHitCheck decides
/// what counts as the UI (NGUI's raycast when unset). FTUEBlockingInput stops every gesture.
/// </summary>
public class SVTouchManager : MonoBehaviour
{
	private static SVTouchManager _instance;

	/// <summary>
	/// Whether a gesture at that screen position (with that event; null for a forced reset) is
	/// on the UI.
	/// </summary>
	public static Func<Vector2, SVGestureEvent, bool> UIHitCheck;

	public bool guiTouchSwallow = true;
	public bool FTUEBlockingInput;

	public static SVTouchManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<SVTouchManager>();
			}
			return _instance;
		}
	}

	private void Awake()
	{
		if (_instance == null || _instance == this)
		{
			_instance = this;
		}
		gameObject.AddComponent<TapRecognizer>().OnGesture += g => Dispatch(new SVTapEvent(g));
		gameObject.AddComponent<LongPressRecognizer>().OnGesture += g => Dispatch(new SVHoldEvent(g));
		gameObject.AddComponent<DragRecognizer>().OnGesture += g => Dispatch(new SVDragEvent(g));
		DragRecognizer twoFingerDrag = gameObject.AddComponent<DragRecognizer>();
		twoFingerDrag.RequiredFingerCount = 2;
		twoFingerDrag.OnGesture += g => Dispatch(new SVTwoFingerDragEvent(g));
		PinchRecognizer pinch = gameObject.AddComponent<PinchRecognizer>();
		pinch.RequiredFingerCount = 2;
		pinch.OnGesture += g => Dispatch(new SVPinchEvent(g));
		TwistRecognizer twist = gameObject.AddComponent<TwistRecognizer>();
		twist.RequiredFingerCount = 2;
		twist.OnGesture += g => Dispatch(new SVTwistEvent(g));
		gameObject.AddComponent<FingerDownDetector>().OnFingerEvent += e => Dispatch(new SVFingerDownEvent(e));
		gameObject.AddComponent<FingerUpDetector>().OnFingerEvent += e => Dispatch(new SVFingerUpEvent(e));
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	/// <summary>
	/// Hands the gesture to the current game state unless input is blocked or the UI keeps it.
	/// True when the state handled it.
	/// </summary>
	private bool Dispatch(SVGestureEvent gesture)
	{
		if (FTUEBlockingInput)
		{
			return false;
		}
		bool onUI = UIHitCheck != null ? UIHitCheck(gesture.Position, gesture) : UICamera.Raycast(gesture.Position);
		if (onUI && guiTouchSwallow)
		{
			return false;
		}
		SVGameStateManager states = SVGameStateManager.Instance;
		SVGameState state = states != null ? states.CurrentState() : null;
		return state != null && state.HandleGesture(gesture);
	}

	/// <summary>
	/// The point on the ground under a screen position: where the ray from the main camera first
	/// meets one of the colliders, or else where it meets the plane y = 0 (zero when it never
	/// does).
	/// </summary>
	public static Vector3 GroundPositionFromScreenAndColliders(Vector3 screenPosition, Collider[] colliders)
	{
		Camera camera = Camera.main;
		if (camera == null)
		{
			return Vector3.zero;
		}
		Ray ray = camera.ScreenPointToRay(screenPosition);
		bool found = false;
		RaycastHit nearest = new RaycastHit();
		if (colliders != null)
		{
			foreach (Collider collider in colliders)
			{
				RaycastHit hit;
				if (collider != null && collider.Raycast(ray, out hit, float.MaxValue) && (!found || hit.distance < nearest.distance))
				{
					nearest = hit;
					found = true;
				}
			}
		}
		if (found)
		{
			return nearest.point;
		}
		float enter;
		Plane ground = new Plane(Vector3.up, Vector3.zero);
		return ground.Raycast(ray, out enter) ? ray.GetPoint(enter) : Vector3.zero;
	}
}
