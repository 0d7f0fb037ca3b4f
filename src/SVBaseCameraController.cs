using UnityEngine;

/// <summary>
/// The base of the game's camera controllers. The controller enabled last is the active one,
/// found through ActiveCamera / GetActiveCamera; when it is disabled there is none until another
/// is enabled. A controller is a gesture listener of the game states; the base handles nothing.
/// </summary>
public class SVBaseCameraController : MonoBehaviour, IGestureListener
{
	private static SVBaseCameraController _activeCamera;

	public static SVBaseCameraController ActiveCamera
	{
		get { return _activeCamera; }
	}

	/// <summary>The active controller when it is a T, else null.</summary>
	public static T GetActiveCamera<T>() where T : SVBaseCameraController
	{
		return _activeCamera as T;
	}

	protected virtual void OnEnable()
	{
		_activeCamera = this;
	}

	protected virtual void OnDisable()
	{
		if (_activeCamera == this)
		{
			_activeCamera = null;
		}
	}

	public virtual bool HandleGesture(SVGestureEvent gesture)
	{
		return false;
	}
}
