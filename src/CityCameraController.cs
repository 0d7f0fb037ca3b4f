using UnityEngine;

/// <summary>
/// The city's camera controller, on the main camera. It keeps the focus inside the world's
/// bounds, hands gestures and its per-frame move to its current camera mode (the default, the
/// placement or the simulation mode beside it), and zooms and turns around a chosen screen point
/// (the zoom-rotate focus) instead of the screen's centre while one is set. Gestures over an open
/// dialog move the camera only while allowCameraInteractionOverDialog is set.
/// </summary>
public partial class CityCameraController : SVRTSCameraController
{
	private static CityCameraController _mainGameCamera;

	/// <summary>False while the camera must not notify the UI of its moves (during placement).</summary>
	public bool sendUIEvents = true;
	public bool allowCameraInteractionOverDialog = true;
	/// <summary>Whether turning the camera also zooms it.</summary>
	public bool enableZoomOnRotation;

	private SVCameraMode _cameraMode;
	private SVCameraMode _pendingMode;
	private bool _hasZoomRotateFocus;
	private Vector3 _zoomRotateFocusPosition;

	/// <summary>The city camera on the main camera.</summary>
	public static CityCameraController MainGameCamera
	{
		get
		{
			if (_mainGameCamera == null && Camera.main != null)
			{
				_mainGameCamera = Camera.main.GetComponent<CityCameraController>();
			}
			return _mainGameCamera;
		}
	}

	/// <summary>The current camera mode; null while the camera runs on its own.</summary>
	public SVCameraMode CameraMode
	{
		get { return _cameraMode; }
	}

	protected override void Awake()
	{
		base.Awake();
		if (GetComponent<Camera>() != null && (Camera.main == null || Camera.main.gameObject == gameObject))
		{
			_mainGameCamera = this;
		}
	}

	private void Start()
	{
		if (_cameraMode == null)
		{
			SetCameraMode(GetComponent<CityDefaultCameraMode>(), true);
		}
	}

	private void OnDestroy()
	{
		if (_mainGameCamera == this)
		{
			_mainGameCamera = null;
		}
	}

	/// <summary>
	/// Switches to another mode: the current one is deactivated, and the new one activated at
	/// once when immediate, else once the old one reports its leaving complete.
	/// </summary>
	public void SetCameraMode(SVCameraMode mode, bool immediate)
	{
		if (mode == _cameraMode)
		{
			return;
		}
		SVCameraMode previous = _cameraMode;
		if (previous != null)
		{
			previous.DeactivateMode();
		}
		if (immediate || previous == null || previous.IsDeactivateComplete())
		{
			_cameraMode = mode;
			_pendingMode = null;
			if (mode != null)
			{
				mode.ActivateMode();
			}
		}
		else
		{
			_pendingMode = mode;
		}
	}

	#region Gestures

	public override bool HandleGesture(SVGestureEvent gesture)
	{
		if (!IsTouchEnabled)
		{
			return false;
		}
		if (!allowCameraInteractionOverDialog)
		{
			bool dialogOpen = false;
			IsAnyDialogOpen(ref dialogOpen);
			if (dialogOpen)
			{
				return false;
			}
		}
		if (_cameraMode != null)
		{
			return _cameraMode.HandleGesture(gesture);
		}
		return DefaultHandleGesture(gesture);
	}

	/// <summary>The mode picks how each kind of gesture moves the camera.</summary>
	public override bool DefaultHandleGesture(SVGestureEvent gesture)
	{
		if (_cameraMode == null)
		{
			return base.DefaultHandleGesture(gesture);
		}
		SVDragEvent drag = gesture as SVDragEvent;
		if (drag != null)
		{
			return drag.TouchCount >= 2 ? _cameraMode.HandleTilt(drag) : _cameraMode.HandleDrag(drag);
		}
		SVPinchEvent pinch = gesture as SVPinchEvent;
		if (pinch != null)
		{
			return _cameraMode.HandlePinch(pinch);
		}
		SVTwistEvent twist = gesture as SVTwistEvent;
		if (twist != null)
		{
			return _cameraMode.HandleTwist(twist);
		}
		return false;
	}

	#endregion

	#region Frame

	protected override void CameraUpdate()
	{
		if (_pendingMode != null && (_cameraMode == null || _cameraMode.IsDeactivateComplete()))
		{
			_cameraMode = _pendingMode;
			_pendingMode = null;
			_cameraMode.ActivateMode();
		}

		Vector3 anchorBefore = Vector3.zero;
		bool keepAnchor = _hasZoomRotateFocus && GroundPoint(_zoomRotateFocusPosition, out anchorBefore);

		if (_cameraMode != null)
		{
			_cameraMode.CameraUpdate();
		}
		else
		{
			DefaultCameraUpdate();
		}

		// Zooming and turning keep the chosen ground point under its screen point.
		Vector3 anchorAfter;
		if (keepAnchor && GroundPoint(_zoomRotateFocusPosition, out anchorAfter))
		{
			Vector3 shift = anchorBefore - anchorAfter;
			shift.y = 0f;
			focus += shift;
			focusTarget += shift;
			ApplyTransform();
		}
	}

	#endregion

	#region Focus

	/// <summary>The ground point at the middle of the screen.</summary>
	public Vector3 GetCameraFocus()
	{
		return GetCameraFocus(Vector3.zero, false);
	}

	/// <summary>
	/// The ground point at the middle of the screen moved by screenOffset pixels, kept inside the
	/// world's bounds when clampToWorld; the focus itself when the screen shows no ground there.
	/// </summary>
	public Vector3 GetCameraFocus(Vector3 screenOffset, bool clampToWorld)
	{
		Vector3 point;
		Vector2 screenPoint = new Vector2(Screen.width * 0.5f + screenOffset.x, Screen.height * 0.5f + screenOffset.y);
		if (!GroundPoint(screenPoint, out point))
		{
			point = focus;
		}
		return clampToWorld ? ClampPointToWorldBounds(point) : point;
	}

	/// <summary>The point moved inside the world's edges on the ground plane.</summary>
	public Vector3 ClampPointToWorldBounds(Vector3 point)
	{
		ClampToWorldEdges(ref point);
		return point;
	}

	/// <summary>Whether a dialog is open over the city (CityCameraController.Bounds.cs).</summary>
	partial void IsAnyDialogOpen(ref bool open);

	/// <summary>Keeps a point inside the board's edges (CityCameraController.Bounds.cs).</summary>
	partial void ClampToWorldEdges(ref Vector3 point);

	protected override Vector3 ClampFocus(Vector3 point)
	{
		return ClampPointToWorldBounds(point);
	}

	/// <summary>Zoom and turn around this screen point from now on.</summary>
	public void SetZoomRotateFocusPosition(Vector3 screenPosition)
	{
		_hasZoomRotateFocus = true;
		_zoomRotateFocusPosition = screenPosition;
	}

	/// <summary>Zoom and turn around the middle of the screen again.</summary>
	public void ClearZoomRotateFocusPosition()
	{
		_hasZoomRotateFocus = false;
	}

	/// <summary>The transform whose rotation is the camera's.</summary>
	public Transform getRotationTransform()
	{
		return transform;
	}

	#endregion
}
