/*
 * Runs a one-time camera sequence when a drainer project starts. Input is blocked and the city
 * camera tweens in on the bus stop and holds there. It then tweens back out to its default
 * rotation, and input is released after a final wait.
 */
using UnityEngine;
using System.Collections;

public class BusStopCameraController : MonoBehaviour 
{
	private const string BUS_CAMERA_ANIMATION = "bus_camera_animation";

	public void ZoomCameraOnComplete()
    {
		// Once the flag is set, later calls return without zooming.
		if(FlagsHelper.IsFlagSet(BUS_CAMERA_ANIMATION))
		{
			return;
		}

		StartCoroutine(CoZoomCameraOnComplete());
		FlagsHelper.SetFlag(BUS_CAMERA_ANIMATION);
	}

	protected IEnumerator CoZoomCameraOnComplete()
	{
		CityCameraController camController = SVBaseCameraController.GetActiveCamera<CityCameraController>();
		SVTouchManager.Instance.FTUEBlockingInput = true;
		camController = SVBaseCameraController.GetActiveCamera<CityCameraController>();
		camController.TweenTo(BusStopController.Instance.transform.position, 
                              400,
                              25, 160, 2.0f, null, false, false,
                              ZTween.Ease.EaseOutQuad);
		
		// Holds on the bus stop before tweening back to the default rotation vector.
		yield return new WaitForSeconds(4);
		camController.TweenTo(BusStopController.Instance.transform.position, 
                              600,
                              camController.defaultCameraRotationVector.x,
                              camController.defaultCameraRotationVector.y,
                              1.5f, null, false, false,
                              ZTween.Ease.EaseOutQuad);
		yield return new WaitForSeconds(1.5f);
		SVTouchManager.Instance.FTUEBlockingInput = false;
	}
}
