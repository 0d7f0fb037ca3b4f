using System;
using UnityEngine;

/// <summary>
/// A strategy-game camera on the camera's object: it looks down at a focus point on the ground
/// from a distance, at a pitch (x) and a yaw (y) in degrees. Dragging pans the focus so the ground
/// follows the finger, pinching zooms between minDistance and maxDistance, twisting turns the
/// yaw, and a two-finger drag tilts the pitch between the lower and upper bounds. The camera eases
/// towards its targets each frame; TweenTo and FocusAtLocation move it over a given time, and a
/// cancellable move stops when the player touches the camera. Zoom values are 0 (closest) to 1.
/// </summary>
public class SVRTSCameraController : SVBaseCameraController
{
	private const float kDefaultMinDistance = 200f;
	private const float kDefaultMaxDistance = 1000f;

	public float minDistance = kDefaultMinDistance;
	public float maxDistance = kDefaultMaxDistance;

	/// <summary>The pitch (x) and yaw (y) the camera starts at and returns to.</summary>
	public Vector2 defaultCameraRotationVector = new Vector2(45f, 45f);
	/// <summary>The lowest pitch (x) tilting reaches.</summary>
	public Vector2 cameraRotationEulerBoundsLower = new Vector2(20f, 0f);
	/// <summary>The highest pitch (x) tilting reaches.</summary>
	public Vector2 cameraRotationEulerBoundsUpper = new Vector2(70f, 360f);

	/// <summary>How fast (per second) the camera closes in on its targets.</summary>
	public float followSharpness = 10f;
	/// <summary>World units per second of a move given no time of its own.</summary>
	public float defaultPanSpeed = 600f;
	public float twistDegreesPerUnit = 1f;
	public float tiltDegreesPerPixel = 0.2f;
	public float pinchDistancePerPixel = 2f;

	/// <summary>Where the camera is headed to look at.</summary>
	public Vector3 focusTarget;
	/// <summary>Where the camera looks now.</summary>
	public Vector3 focus;
	/// <summary>The camera's distance from the focus now.</summary>
	public float cameraDistance;

	protected float _targetDistance;
	protected Vector2 _rotation;
	protected Vector2 _targetRotation;
	private bool _touchEnabled = true;

	private bool _tweening;
	private bool _tweenCancellable;
	private float _tweenStart;
	private float _tweenDuration;
	private ZTween.EaseFunction _tweenEase;
	private Vector3 _fromFocus;
	private Vector3 _toFocus;
	private float _fromDistance;
	private float _toDistance;
	private Vector2 _fromRotation;
	private Vector2 _toRotation;
	private Action _tweenDone;

	#region Zoom values

	/// <summary>The distance for a zoom value (0 closest, 1 farthest).</summary>
	public float GetDistanceForZoomValue(float zoomValue)
	{
		return Mathf.Lerp(minDistance, maxDistance, Mathf.Clamp01(zoomValue));
	}

	/// <summary>The active camera's distance for a zoom value; the default range without one.</summary>
	public static float GetNonNormalizedDistance(float zoomValue)
	{
		SVRTSCameraController active = GetActiveCamera<SVRTSCameraController>();
		if (active != null)
		{
			return active.GetDistanceForZoomValue(zoomValue);
		}
		return Mathf.Lerp(kDefaultMinDistance, kDefaultMaxDistance, Mathf.Clamp01(zoomValue));
	}

	/// <summary>The active camera's zoom as a value from 0 to 1; 0 without one.</summary>
	public static float GetNormalizedDistance()
	{
		SVRTSCameraController active = GetActiveCamera<SVRTSCameraController>();
		if (active == null)
		{
			return 0f;
		}
		return Mathf.InverseLerp(active.minDistance, active.maxDistance, active.cameraDistance);
	}

	#endregion

	#region Moves

	/// <summary>
	/// Moves the camera over time seconds to the given focus, distance, pitch and yaw (null keeps
	/// the current one), then calls onComplete. snap moves at once. A cancellable move stops where
	/// it is when the player touches the camera.
	/// </summary>
	public void TweenTo(Vector3? target, float? distance, float? pitch, float? yaw, float time, Action onComplete, bool snap, bool cancellable, ZTween.Ease ease)
	{
		FinishTween(false);
		Vector3 toFocus = target.HasValue ? ClampFocus(target.Value) : focusTarget;
		float toDistance = distance.HasValue ? ClampDistance(distance.Value) : _targetDistance;
		Vector2 toRotation = new Vector2(pitch.HasValue ? ClampPitch(pitch.Value) : _targetRotation.x, yaw.HasValue ? yaw.Value : _targetRotation.y);

		if (snap || time <= 0f)
		{
			focusTarget = focus = toFocus;
			_targetDistance = cameraDistance = toDistance;
			_targetRotation = _rotation = toRotation;
			ApplyTransform();
			if (onComplete != null)
			{
				onComplete();
			}
			return;
		}

		_tweening = true;
		_tweenCancellable = cancellable;
		_tweenStart = Time.time;
		_tweenDuration = time;
		_tweenEase = ZTween.GetEaseFunction(ease);
		_fromFocus = focus;
		_toFocus = toFocus;
		_fromDistance = cameraDistance;
		_toDistance = toDistance;
		_fromRotation = _rotation;
		// The yaw turns the short way round.
		_toRotation = new Vector2(toRotation.x, _rotation.y + DeltaAngle(_rotation.y, toRotation.y));
		_tweenDone = onComplete;
	}

	/// <summary>
	/// Moves the focus to target, and the distance to distance unless it is 0, over time seconds
	/// (0: at the camera's pan speed), keeping the rotation.
	/// </summary>
	public void FocusAtLocation(Vector3 target, float distance = 0f, float time = 0f, Action onComplete = null, bool snap = false, bool cancellable = true)
	{
		if (time <= 0f && !snap)
		{
			time = Mathf.Max(0.1f, (target - focus).magnitude / Mathf.Max(1f, defaultPanSpeed));
		}
		float? toDistance = distance > 0f ? (float?)distance : null;
		TweenTo(target, toDistance, null, null, time, onComplete, snap, cancellable, ZTween.Ease.EaseOutQuad);
	}

	public void SetTouchEnabled(bool enabled)
	{
		_touchEnabled = enabled;
	}

	public bool IsTouchEnabled
	{
		get { return _touchEnabled; }
	}

	#endregion

	#region Gestures

	public override bool HandleGesture(SVGestureEvent gesture)
	{
		if (!_touchEnabled)
		{
			return false;
		}
		return DefaultHandleGesture(gesture);
	}

	/// <summary>Sorts a gesture to drag, tilt (two-finger drag), pinch or twist.</summary>
	public virtual bool DefaultHandleGesture(SVGestureEvent gesture)
	{
		SVDragEvent drag = gesture as SVDragEvent;
		if (drag != null)
		{
			return drag.TouchCount >= 2 ? DefaultHandleTilt(drag) : DefaultHandleDrag(drag);
		}
		SVPinchEvent pinch = gesture as SVPinchEvent;
		if (pinch != null)
		{
			return DefaultHandlePinch(pinch);
		}
		SVTwistEvent twist = gesture as SVTwistEvent;
		if (twist != null)
		{
			return DefaultHandleTwist(twist);
		}
		return false;
	}

	/// <summary>Pans so that the ground point under the finger stays under it.</summary>
	public bool DefaultHandleDrag(SVDragEvent gesture)
	{
		CancelTweenByTouch();
		Vector2 position = gesture.Position;
		Vector2 previous = position - gesture.Delta;
		Vector3 from;
		Vector3 to;
		if (!GroundPoint(previous, out from) || !GroundPoint(position, out to))
		{
			return false;
		}
		focusTarget = ClampFocus(focusTarget + (from - to));
		return true;
	}

	/// <summary>Tilts the pitch by the vertical move of two fingers.</summary>
	public bool DefaultHandleTilt(SVDragEvent gesture)
	{
		CancelTweenByTouch();
		_targetRotation.x = ClampPitch(_targetRotation.x - gesture.Delta.y * tiltDegreesPerPixel);
		return true;
	}

	public bool DefaultHandleTwist(SVTwistEvent gesture)
	{
		CancelTweenByTouch();
		_targetRotation.y += gesture.DeltaRotation * twistDegreesPerUnit;
		return true;
	}

	/// <summary>Spreading the fingers brings the camera closer.</summary>
	public bool DefaultHandlePinch(SVPinchEvent gesture)
	{
		CancelTweenByTouch();
		_targetDistance = ClampDistance(_targetDistance - gesture.Delta * pinchDistancePerPixel);
		return true;
	}

	#endregion

	#region Frame

	/// <summary>
	/// A camera placed looking down at the ground keeps that view; any other starts at the
	/// default rotation, halfway zoomed, over its focus.
	/// </summary>
	protected virtual void Awake()
	{
		Vector3 euler = transform.rotation.eulerAngles;
		Ray view = new Ray(transform.position, transform.rotation * Vector3.forward);
		Plane ground = new Plane(Vector3.up, new Vector3(0f, focus.y, 0f));
		float enter;
		if (euler.x > 0f && euler.x < 90f && ground.Raycast(view, out enter))
		{
			focus = view.GetPoint(enter);
			cameraDistance = _targetDistance = ClampDistance(enter);
			_rotation = _targetRotation = new Vector2(ClampPitch(euler.x), euler.y);
		}
		else
		{
			cameraDistance = _targetDistance = ClampDistance(Mathf.Lerp(minDistance, maxDistance, 0.5f));
			_rotation = _targetRotation = new Vector2(ClampPitch(defaultCameraRotationVector.x), defaultCameraRotationVector.y);
		}
		focusTarget = focus;
		ApplyTransform();
	}

	protected virtual void LateUpdate()
	{
		CameraUpdate();
	}

	/// <summary>The camera's per-frame move; a mode may take it over.</summary>
	protected virtual void CameraUpdate()
	{
		DefaultCameraUpdate();
	}

	/// <summary>Runs the current move, or eases towards the targets, and places the camera.</summary>
	public void DefaultCameraUpdate()
	{
		if (_tweening)
		{
			float ratio = _tweenDuration <= 0f ? 1f : Mathf.Clamp01((Time.time - _tweenStart) / _tweenDuration);
			focus = focusTarget = new Vector3(
				_tweenEase(_fromFocus.x, _toFocus.x, ratio),
				_tweenEase(_fromFocus.y, _toFocus.y, ratio),
				_tweenEase(_fromFocus.z, _toFocus.z, ratio));
			cameraDistance = _targetDistance = _tweenEase(_fromDistance, _toDistance, ratio);
			_rotation = _targetRotation = new Vector2(_tweenEase(_fromRotation.x, _toRotation.x, ratio), _tweenEase(_fromRotation.y, _toRotation.y, ratio));
			ApplyTransform();
			if (ratio >= 1f)
			{
				FinishTween(true);
			}
			return;
		}

		float step = 1f - Mathf.Exp(-followSharpness * Time.deltaTime);
		focus = Vector3.Lerp(focus, focusTarget, step);
		cameraDistance = Mathf.Lerp(cameraDistance, _targetDistance, step);
		_rotation = new Vector2(Mathf.Lerp(_rotation.x, _targetRotation.x, step), _rotation.y + DeltaAngle(_rotation.y, _targetRotation.y) * step);
		ApplyTransform();
	}

	#endregion

	#region Helpers

	/// <summary>Where the camera should be kept to look at; the base camera has no bounds.</summary>
	protected virtual Vector3 ClampFocus(Vector3 point)
	{
		return point;
	}

	protected float ClampDistance(float distance)
	{
		return Mathf.Clamp(distance, Mathf.Min(minDistance, maxDistance), Mathf.Max(minDistance, maxDistance));
	}

	protected float ClampPitch(float pitch)
	{
		return Mathf.Clamp(pitch, cameraRotationEulerBoundsLower.x, Mathf.Max(cameraRotationEulerBoundsLower.x, cameraRotationEulerBoundsUpper.x));
	}

	/// <summary>The point on the ground (the focus height) under a screen position.</summary>
	protected bool GroundPoint(Vector2 screenPosition, out Vector3 point)
	{
		point = Vector3.zero;
		Camera cam = GetComponent<Camera>();
		if (cam == null)
		{
			return false;
		}
		Ray ray = cam.ScreenPointToRay(new Vector3(screenPosition.x, screenPosition.y, 0f));
		Plane ground = new Plane(Vector3.up, new Vector3(0f, focus.y, 0f));
		float enter;
		if (!ground.Raycast(ray, out enter))
		{
			return false;
		}
		point = ray.GetPoint(enter);
		return true;
	}

	/// <summary>Places the camera at the distance from the focus, looking at it.</summary>
	protected void ApplyTransform()
	{
		Quaternion rotation = Quaternion.Euler(_rotation.x, _rotation.y, 0f);
		transform.rotation = rotation;
		transform.position = focus - rotation * Vector3.forward * cameraDistance;
	}

	/// <summary>The shortest turn, in degrees from -180 to 180, from one angle to another.</summary>
	private static float DeltaAngle(float from, float to)
	{
		float delta = (to - from) % 360f;
		if (delta > 180f)
		{
			delta -= 360f;
		}
		else if (delta < -180f)
		{
			delta += 360f;
		}
		return delta;
	}

	private void CancelTweenByTouch()
	{
		if (_tweening && _tweenCancellable)
		{
			_tweening = false;
			_tweenDone = null;
		}
	}

	private void FinishTween(bool completed)
	{
		if (!_tweening)
		{
			return;
		}
		_tweening = false;
		Action done = _tweenDone;
		_tweenDone = null;
		if (completed && done != null)
		{
			done();
		}
	}

	#endregion
}
