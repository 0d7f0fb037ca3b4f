/*
 * Polls the required Animation component each frame and calls Delegate with the clip name when
 * playback stops, storing that name when playback starts.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class SVAnimationEvent : MonoBehaviour
{
	public Action<string> Delegate;
	
	private Animation _animation;
	private bool _isPlaying;
	private string _animationName;
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start ()
	{
		_animation = GetComponent<Animation>();
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update ()
	{
		// Reacting only to state changes fires the callback once per stop.
		if (_isPlaying != _animation.isPlaying)
		{
			_isPlaying = _animation.isPlaying;
			if (!_isPlaying)
			{
                if (Delegate != null)
                {
                    Delegate(_animationName);
                }
			}
			else
			{
				_animationName = _animation.clip.name;
			}
		}
	}
}
