using UnityEngine;

/// <summary>
/// A way the camera behaves (default play, placement, simulation): it sits beside the camera
/// controller, which hands it the gestures and calls CameraUpdate each frame while it is the
/// controller's mode. The base mode does what the controller does by default.
/// </summary>
public class SVCameraMode : MonoBehaviour
{
	protected SVRTSCameraController _cameraController;
	protected string _id;
	protected bool _isActive;

	public string Id
	{
		get { return _id; }
	}

	public bool IsActive
	{
		get { return _isActive; }
	}

	/// <summary>Finds the controller this mode drives; modes call it from their Awake.</summary>
	protected void OnAwake()
	{
		_cameraController = GetComponent<SVRTSCameraController>();
	}

	public virtual void ActivateMode()
	{
		_isActive = true;
	}

	public virtual void DeactivateMode()
	{
		_isActive = false;
	}

	/// <summary>True once the mode has finished leaving, so the next one may start.</summary>
	public virtual bool IsDeactivateComplete()
	{
		return !_isActive;
	}

	public virtual bool HandleGesture(SVGestureEvent gesture)
	{
		return _cameraController.DefaultHandleGesture(gesture);
	}

	public virtual bool HandleDrag(SVDragEvent gesture)
	{
		return _cameraController.DefaultHandleDrag(gesture);
	}

	public virtual bool HandleTilt(SVDragEvent gesture)
	{
		return _cameraController.DefaultHandleTilt(gesture);
	}

	public virtual bool HandleTwist(SVTwistEvent gesture)
	{
		return _cameraController.DefaultHandleTwist(gesture);
	}

	public virtual bool HandlePinch(SVPinchEvent gesture)
	{
		return _cameraController.DefaultHandlePinch(gesture);
	}

	public virtual void CameraUpdate()
	{
		_cameraController.DefaultCameraUpdate();
	}
}
