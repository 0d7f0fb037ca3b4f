/*
 * Drives the camera while the player places something in the city. ActivateMode saves the upper
 * rotation bounds, caps their x at placementRotation and turns off UI events. ZoomToTarget then
 * tweens the camera over a target, optionally changing distance and rotation. DeactivateMode
 * restores the bounds and UI events and tweens back to the rotation taken by RecordCameraRotation,
 * which must be called first or the stored angles stay zero. Input goes to the controller's
 * default handlers, except tilt, and scroll velocity is applied in CameraUpdate.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[RequireComponent(typeof(CityCameraController))]
public class CityPlacementCameraMode : SVCameraMode
{
	public bool changeZoomLevelOnModeEnter;
	
	/// <summary>
	/// Vertical offset added to the tween target; ZoomToTarget stores it even while the mode is
	/// inactive.
	/// </summary>
	private float _zoomHeightOffset;
	public float placementRotation = 40f;
	
	public bool changeRotationOnModeEnter = true;
	
	public float landscapeZoom = 0.1f;
	public float zoomDuration = 0.8f;
	
	/// <summary>
	/// Margin kept from each screen edge, as a fraction, when clamping the focus point: 0.2 on a
	/// 1000 px wide screen limits x to 200..800.
	/// </summary>
	public float centerBorder = 0.2f;
	
	/// <summary>
	/// Reset by ActivateMode, so only the first off-centre ZoomToTarget after activation sets a
	/// focus position.
	/// </summary>
	private bool _isFirstTarget = true;
	private Vector3 _touchPos = Vector3.zero;
	
	private Vector3 _scrollVelocity = Vector3.zero;
	
	/// <summary>
	/// Filled by RecordCameraRotation and used as the x and y angles of the tween in
	/// DeactivateMode.
	/// </summary>
	private Vector3 _previousCameraRotation = Vector3.zero;
	/// <summary>
	/// Holds the bounds from before ActivateMode so DeactivateMode can put them back.
	/// </summary>
	public Vector2 _previousCameraRotationBounds = Vector2.one;
	
	public CityCameraController CityCam
	{
		get { return _cameraController as CityCameraController; }
	}
	
	public void Awake()
	{
		OnAwake();
		_id = "city_placement";
	}
	
	public override void ActivateMode()
	{
		_isActive = true;
		_isFirstTarget = true;
		CityCam.sendUIEvents = false;
		_previousCameraRotationBounds = CityCam.cameraRotationEulerBoundsUpper;
		// Only x is replaced, so with placementRotation 40 and saved bounds (60, 80) the upper
		// bounds become (40, 80).
		CityCam.cameraRotationEulerBoundsUpper = new Vector2(placementRotation, _previousCameraRotationBounds.y);
	}
	
	public void ZoomToTarget(Vector3 target, float heightOffset, bool centerOntarget)
	{
		CityCameraController cityCam = CityCam;
		// While inactive the call only remembers the offset and does not move the camera.
		if (!_isActive)
		{
			_zoomHeightOffset = heightOffset;
			return;
		}
		
		_zoomHeightOffset = heightOffset;
		float zoomValue = landscapeZoom;
		float zoomDistance = cityCam.cameraDistance;
		
        if (centerOntarget)
        {
            cityCam.ClearZoomRotateFocusPosition();
        }
        else if (_isFirstTarget)
        {
            _touchPos = Camera.main.WorldToScreenPoint(target);
            _touchPos.x = Mathf.Clamp(_touchPos.x, Screen.width * centerBorder, Screen.width - Screen.width * centerBorder);
            _touchPos.y = Mathf.Clamp(_touchPos.y, Screen.height * centerBorder, Screen.height - Screen.height * centerBorder);
            cityCam.SetZoomRotateFocusPosition(_touchPos);
        }
		
		// When this is false the tween keeps the current cameraDistance.
		if (changeZoomLevelOnModeEnter)
		{
			zoomDistance = cityCam.GetDistanceForZoomValue(zoomValue);
		}
		
		// The camera only moves when this is true; otherwise the call may still set a focus
		// position.
		if (changeRotationOnModeEnter)
		{
			cityCam.TweenTo(target + new Vector3(0, _zoomHeightOffset, 0), zoomDistance, placementRotation, null, zoomDuration, () =>
			{
				cityCam.ClearZoomRotateFocusPosition();
			}, false, true, ZTween.Ease.EaseOutQuad);
		}
		
		_scrollVelocity = Vector3.zero;
		
		_isFirstTarget = false;
	}
	
	public override void DeactivateMode()
	{
		_isActive = false;
		
		CityCam.enableZoomOnRotation = false;
		
		if (changeRotationOnModeEnter)
		{
			// Null target and distance are passed, while the x and y rotation come from the
			// recorded angles.
			CityCam.TweenTo(null, null, _previousCameraRotation.x, _previousCameraRotation.y, zoomDuration, () =>
			{
				CityCam.ClearZoomRotateFocusPosition();
			}, false, true, ZTween.Ease.EaseOutQuad);
		}

        CityCam.cameraRotationEulerBoundsUpper = _previousCameraRotationBounds;
		CityCam.sendUIEvents = true;
	}
	
	public override bool IsDeactivateComplete()
	{
		// No wait for the return tween, since DeactivateMode has already cleared _isActive.
		return !_isActive;
	}
	
	public override bool HandleGesture(SVGestureEvent gesture)
	{
		bool ret = _cameraController.DefaultHandleGesture(gesture);
		
		return ret;
	}
	
	public override bool HandleDrag(SVDragEvent gesture)
	{
		return _cameraController.DefaultHandleDrag(gesture);
	}
	
	public override bool HandleTilt(SVDragEvent gesture)
	{
		// Tilt is always refused in this mode.
		return false;
	}
	
	public override bool HandleTwist(SVTwistEvent gesture)
	{
		return _cameraController.DefaultHandleTwist(gesture);
	}
	
	public override bool HandlePinch(SVPinchEvent gesture)
	{
		return _cameraController.DefaultHandlePinch(gesture);
	}
	
	public override void CameraUpdate()
	{
		if (_scrollVelocity != Vector3.zero)
		{
			CityCameraController cityCam = CityCam;
			// The difference between the focus for the velocity and the focus for zero turns the
			// velocity into a world offset from the current focus, which is then clamped to the
			// world bounds.
			Vector3 target = cityCam.focusTarget + cityCam.GetCameraFocus(_scrollVelocity, false) - cityCam.GetCameraFocus(Vector3.zero, false);
			cityCam.focusTarget = cityCam.ClampPointToWorldBounds(target);
			
			// Cleared after one use, so each SetScrollVelocity shifts the focus for one update
			// only.
			_scrollVelocity = Vector3.zero;
		}
		
		_cameraController.DefaultCameraUpdate();
	}
	
	public void SetScrollVelocity(Vector3 scrollVelocity)
	{
		_scrollVelocity = scrollVelocity;
	}
	
	public void RecordCameraRotation()
	{
		_previousCameraRotation = CityCam.getRotationTransform().eulerAngles;
	}
}
