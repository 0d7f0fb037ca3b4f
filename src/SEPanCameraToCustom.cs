using System;
using UnityEngine;
using Valteren.Game;

/**
* @NOTE
* Similar to SutTutorialPanCameraTo but you can select the angles at which the camera
* will pan to.
*
* This does not select different starting angles and offsets for ortho perspective so
* just be aware and test this if you use it for ortho camera specific task
*/
public class SEPanCameraToCustom : SVSequenceEffect
{
	[SerializeField]
	protected PositionFinder _positionFinder;

    [SerializeField]
    private bool _defaultAngle;

	[Tooltip("Optional override for the time to move the camera. Leave at 0 to use the camera's default speed.")]
	[SerializeField]
	private float _timeOverride = 0.0f;

	[Tooltip("Whether the node finishes after the pan completes or immediately after it is triggered")]
	[SerializeField]
	private bool _waitForPanToFinish = false;

	[Tooltip("Optional offset to add to the value returned from the Position Finder")]
	[SerializeField]
	private Vector3 _positionOffset = Vector3.zero;

    [SerializeField]
    private float _distance = 200;

    [SerializeField]
    private float _xRotation = 25;

    [SerializeField]
    private float _yRotation = 110;

    [Tooltip("Can the user break out of the path.")]
    [SerializeField]
    private bool _cancellable = true;

    [SerializeField]
    private ZTween.Ease _easeMode = ZTween.Ease.EaseOutQuad;

    protected override void OnValidateTask()
	{
		base.OnValidateTask();
		if(_timeOverride < 0)
		{
			Fail("Invalid time override specified : " + _timeOverride);
		}
		else if(!_positionFinder.ValidateFinder())
		{
			Fail("No Position Finder specified to pan the camera to");
		}
	}

	protected override void OnStart()
	{
		base.OnStart();

		// Get the static position to pan to
		Vector3 toPos = _positionFinder.GetPosition();
		
		// Add the optional offset
		toPos += _positionOffset;

		CityCameraController cam = SVBaseCameraController.GetActiveCamera<CityCameraController>();

		// new position calculation 
		if ( cam != null )
		{
			Vector3 focusPos = cam.focus;
			// Closeness is the sum of the x and z gaps from the current focus; height is ignored.
			float a = Mathf.Abs( toPos.x - focusPos.x );
			float c = Mathf.Abs( toPos.z - focusPos.z );
			float totalm = a + c;
			// If the target is within one unit of the focus (e.g. 0.4 + 0.5 = 0.9), keep the
			// current focus so the pan does not jitter.
			if ( totalm < 1 )
			{
				toPos = focusPos;
			}
		}

        float distance = _distance;

		if(cam != null)
		{
			Action callback = null;
			if(_waitForPanToFinish)
			{
				callback = PanFinished;
			}

			// A zero override takes the camera's own focus path, where the angle fields and ease
			// mode are not used.
			if( _timeOverride != 0.0f )
			{
				if( !_defaultAngle )
				{
					cam.TweenTo( toPos, distance, _xRotation, _yRotation, _timeOverride, callback, false, _cancellable,_easeMode );
				}
				else
				{
					// The default angle path always eases with EaseOutQuad, whatever _easeMode
					// holds.
					cam.TweenTo( toPos, distance, cam.defaultCameraRotationVector.x, cam.defaultCameraRotationVector.y, _timeOverride, callback, false, _cancellable,ZTween.Ease.EaseOutQuad );
				}
			}
			else
			{
				cam.FocusAtLocation(toPos, distance, 0, callback, false, _cancellable);
			}
		}
		else
		{
			// Fail is called here, but when not waiting, Finish below still runs.
			Fail("Couldn't find camera reference to pan to!");
		}



		// If there was nothing to wait for, complete the node already
		if(!_waitForPanToFinish)
		{
			Finish();
		}
    }
	
	private void PanFinished()
	{
		Finish();
	}
}
