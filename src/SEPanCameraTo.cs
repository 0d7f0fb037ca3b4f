using UnityEngine;

/// <summary>
/// Pan camera to the location specified by the finder. Pan Camera will fail
/// if no finder is provided.
/// </summary>
public class SEPanCameraTo : SVSequenceEffect
{
	[SerializeField] protected PositionFinder _positionFinder = null;
	
	[SerializeField]
	[Tooltip("Optional override for the time to move the camera. Leave at 0 to use the camera's default speed.")]
	private float _timeOverride = 0f;

	[SerializeField]
	[Tooltip("Whether the camera should always pan at a fixed speed.")]
	private bool _fixedSpeed = true;

	[SerializeField]
	[Tooltip("Panning speed of the camera.")]
	private float _panningSpeed = 150.0f;
	
	[SerializeField]
	[Tooltip("Whether the node finishes after the pan completes or immediately after it is triggered")]
	private bool _waitForPanToFinish = false;
	
	[SerializeField]
	[Range(0.0f, 1.0f)]
	[Tooltip("The zoom level to move the camera to. 0 for Zoomed Out, and 1 for Zoomed In.")]
	private float _zoomLevel = 1.0f;
	
	[SerializeField]
	[Tooltip("Optional offset to add to the value returned from the Position Finder")]
	private Vector3 _positionOffset = Vector3.zero;
	
	[SerializeField]
	private ZTween.Ease _easeMode = ZTween.Ease.EaseInOutQuad;
	
	[SerializeField]
	[Tooltip("Can the user break out of the path.")]
	private bool _cancellable = true;

	protected override void OnValidateTask()
	{
		base.OnValidateTask();
		
		if (_timeOverride < 0.0f)
		{
			Fail("Invalid time override specified : " + _timeOverride);
		}
		
		else if (!_positionFinder.ValidateFinder())
		{
			Fail("No Position Finder specified to pan the camera to");
		}
	}

    protected override void OnStart()
	{
		base.OnStart();
		
		// Calculate the position-to-pan-to using the specified
		// position finder and the provided position offset
        Vector3 worldPosition = _positionFinder.GetPosition();
		worldPosition += _positionOffset;

		//if they are close enough just blend.  
        CityCameraController sceneCamera = SVBaseCameraController.GetActiveCamera<CityCameraController>();
		// Without a camera the focus is the target itself, so the distance below is zero.
		Vector3 focus = sceneCamera != null ? sceneCamera.focus : worldPosition;
		// This is the distance on the ground plane only, ignoring y. Example: dx 0.4 and dz 0.5
		// sum to 0.9, which is under 1, so the focus stays put and only the zoom changes.
		float moveToDiff = Mathf.Abs(worldPosition.x - focus.x)  + 
								Mathf.Abs(worldPosition.z - focus.z);
		if( moveToDiff < 1.0f)
		{
			worldPosition = focus;
		}

		// Calculate the camera distance the same way the
		// CameraSettings does to set the camera distance for a
		// particular zoom level
		float camDist = SVRTSCameraController.GetNonNormalizedDistance(_zoomLevel);
		
		if (_fixedSpeed)
		{
			// Fixed speed overwrites the stored override. Example: 300 units at 150 per second
			// takes 2 seconds. A zero distance gives 0, which goes to FocusAtLocation.
			_timeOverride = (worldPosition - focus).magnitude / _panningSpeed;
		}
		
		// Raise the move-camera event
        if (sceneCamera != null)
        {
			System.Action callback = null;
			if (_waitForPanToFinish)
			{
				callback = PanFinished;
			}
			
			// A zero time uses FocusAtLocation, which moves at the camera's default speed.
			if (_timeOverride != 0f)
			{
				sceneCamera.TweenTo(worldPosition, camDist, sceneCamera.defaultCameraRotationVector.x, sceneCamera.defaultCameraRotationVector.y, _timeOverride, callback, false, _cancellable, _easeMode);
			}
			else
			{
				sceneCamera.FocusAtLocation(worldPosition, camDist, 0, callback, false, _cancellable);
			}
        }
        else
        {
            Fail("Couldn't find camera reference to pan to!");
        }
		
		// Finish immediately if we're supposed to
		if (!_waitForPanToFinish)
		{
			this.Finish();
		}
	}
	
	private void PanFinished()
	{
		// Finish on callback
		this.Finish();
	}
}
