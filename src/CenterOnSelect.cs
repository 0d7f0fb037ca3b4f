/*
 * Moves the active RTS camera to this object, or to an assigned target node, when tapped or when a
 * CenterCamera overload is called. The two shorter overloads fill in the serialized offset and the
 * shared animation duration, then reach the virtual overload. That overload adds the offset on the
 * ground plane, keeps the camera's current focus height and picks a zoom distance.
 */
using UnityEngine;
using Tellatra;

[AddComponentMenu("CityVille/Utilities/Center On Select")]
public class CenterOnSelect : SVTouchBehavior
{
	[SerializeField] protected Transform _targetNode;

	public bool forceCamera = false;
	public Vector2 offset = Vector2.zero;
	public bool zoomCamera = true;
	[Range(0.0f, 1.0f)] public float zoomTo = 1.0f;
	public bool centerOnTap = true;

	public override bool OnTouch( SVGestureEvent gesture )
	{
		if( centerOnTap && enabled )
		{
			if( gesture as SVTapEvent != null )
			{
				CenterCamera();
			}
		}
		return false;
	}

	public void CenterCamera( bool force = false, bool zoomOnce = false )
	{
		CenterCamera( offset.x, offset.y, force, zoomOnce );
	}

	public void CenterCamera( float xOffset, float zOffset, bool force = false, bool zoomOnce = false )
	{
		CenterCamera( xOffset, zOffset, UIPrefabHelper.CenterCameraAnimationSeconds, force, zoomOnce );
	}

	public virtual void CenterCamera( float xOffset, float zOffset, float duration, bool force = false, bool zoomOnce = false )
	{
		Vector3 position;

		if( _targetNode != null )
		{
			position = _targetNode.position;
		}
		else
		{
			position = gameObject.transform.position;
		}

		position.x += xOffset;
		position.z += zOffset;

		SVRTSCameraController camera = SVBaseCameraController.GetActiveCamera<SVRTSCameraController>();

		if( camera != null )
		{
			position.y = camera.focusTarget.y;
			// Distance 0 is passed when neither zoomCamera nor zoomOnce is set; otherwise the
			// camera converts zoomTo, a value from 0 to 1, into a distance.
			float zoomToDistance = !zoomCamera && !zoomOnce ? 0f : camera.GetDistanceForZoomValue( zoomTo );

			camera.FocusAtLocation( position, zoomToDistance, duration, null, false, !forceCamera );
		}
		else
		{
			Debug.LogError("Camera Controller null when trying to center on tap!");
		}
	}
}
