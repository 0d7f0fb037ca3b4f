// Stand-in for PathObjectStopListener (SimpleAI navigation library): watches its object and reports, through the
// static OnPathObjectStopped event, each time the object comes to rest after moving.
using System;
using UnityEngine;

public class PathObjectStopListener : MonoBehaviour
{
	public static event Action<PathObjectStopListener> OnPathObjectStopped;

	private Vector3 m_lastPosition;
	private bool m_moving;

	private void Start()
	{
		m_lastPosition = transform.position;
	}

	private void LateUpdate()
	{
		Vector3 position = transform.position;
		bool movedThisFrame = (position - m_lastPosition).sqrMagnitude > 1e-8f;
		m_lastPosition = position;
		if (m_moving && !movedThisFrame && OnPathObjectStopped != null)
		{
			OnPathObjectStopped(this);
		}
		m_moving = movedThisFrame;
	}
}
