/*
 * Camera mode for normal city viewing. Activation and deactivation only toggle _isActive, so
 * IsDeactivateComplete is true right after DeactivateMode. ZoomToTarget clears the focus position
 * and focuses on the raised target at the distance for zoom value 0.5. Drag, tilt, twist and pinch
 * go to the controller's default handlers. CameraUpdate applies any pending scroll velocity once
 * before the default update.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[RequireComponent(typeof(CityCameraController))]
public class CitySimulatorCameraMode : SVCameraMode
{
	private Vector3 _scrollVelocity = Vector3.zero;
	
	public CityCameraController CityCam
	{
		get { return _cameraController as CityCameraController; }
	}
	
	public void Awake()
	{
		OnAwake();
		_id = "city_simulation";
	}
	
	public override void ActivateMode()
	{
		_isActive = true;
	}
	
	public void ZoomToTarget(Vector3 target, float heightOffset, float tweenTime)
	{
		CityCameraController cityCam = CityCam;
		float zoomDistance = cityCam.GetDistanceForZoomValue(0.5f);
		cityCam.ClearZoomRotateFocusPosition();
		// Drops any pending scroll so it cannot shift the focus after the tween starts.
		_scrollVelocity = Vector3.zero;
		cityCam.FocusAtLocation(target + new Vector3(0, heightOffset, 0), zoomDistance, tweenTime, () => { cityCam.ClearZoomRotateFocusPosition(); }, false, true);
	}
	
	public override void DeactivateMode()
	{
		_isActive = false;
	}
	
	public override bool IsDeactivateComplete()
	{
		return !_isActive;
	}
	
	public override bool HandleGesture(SVGestureEvent gesture)
	{
		// Returns true without calling any handler.
		return true;
	}
	
	public override bool HandleDrag(SVDragEvent gesture)
	{
		return _cameraController.DefaultHandleDrag(gesture);
	}
	
	public override bool HandleTilt(SVDragEvent gesture)
	{
		return _cameraController.DefaultHandleTilt(gesture);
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
			// The difference of the two focus results gives the world offset for the velocity,
			// which is added to the focus and clamped to the world bounds.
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
}
