using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Put on an animated object (a construction box) so that code can wait for a moment of its
/// animation: the clip's animation events call BroadcastEvent with their name, and every callback
/// listening for that name runs.
/// </summary>
public class AnimationEventBroadcaster : MonoBehaviour
{
	private readonly Dictionary<string, Action> _listeners = new Dictionary<string, Action>();

	public void ListenForEvent(string eventName, Action callback)
	{
		Action existing;
		_listeners.TryGetValue(eventName, out existing);
		_listeners[eventName] = existing + callback;
	}

	public void StopListeningForEvent(string eventName, Action callback)
	{
		Action existing;
		if (_listeners.TryGetValue(eventName, out existing))
		{
			existing -= callback;
			if (existing == null)
			{
				_listeners.Remove(eventName);
			}
			else
			{
				_listeners[eventName] = existing;
			}
		}
	}

	/// <summary>
	/// Called by the clip's animation events (their string parameter is the event's name).
	/// </summary>
	public void BroadcastEvent(string eventName)
	{
		Action listeners;
		if (eventName != null && _listeners.TryGetValue(eventName, out listeners) && listeners != null)
		{
			listeners();
		}
	}
}
