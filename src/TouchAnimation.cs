using System;
using UnityEngine;

/// <summary>
/// Plays a building's reaction to a tap: the clip animClip on animTarget when both are set,
/// otherwise (with shouldUseAnim) the squish of its vertex animator; particleOnTouch, when set, is
/// spawned on the building. OnTouchAnimationComplete is raised when the reaction is over. The tap
/// is not used up, so the behaviours after it still see it.
/// </summary>
public class TouchAnimation : SVTouchBehavior
{
	public static event Action<TouchAnimation> OnTouchAnimationComplete;

	public AnimationClip animClip;
	public Animation animTarget;
	public bool shouldUseAnim = true;
	public GameObject particleOnTouch;

	private VertexAnimator _vertexAnimator;
	private bool _waitingForVertexAnimation;

	void Start()
	{
		_vertexAnimator = GetComponent<VertexAnimator>();
	}

	void OnDestroy()
	{
		if (_vertexAnimator != null)
		{
			_vertexAnimator.AnimationFinished -= HandleVertexAnimationFinished;
		}
	}

	public override bool OnTouch(SVGestureEvent gesture)
	{
		if (gesture is SVTapEvent)
		{
			PlayTouchAnimation();
		}
		return false;
	}

	public void PlayTouchAnimation()
	{
		if (particleOnTouch != null)
		{
			GameObject particles = Instantiate(particleOnTouch, transform.position, Quaternion.identity) as GameObject;
			particles.transform.parent = transform;
		}

		if (!shouldUseAnim)
		{
			RaiseComplete();
			return;
		}

		if (animClip != null && animTarget != null)
		{
			if (animTarget.GetClip(animClip.name) == null)
			{
				animTarget.AddClip(animClip, animClip.name);
			}
			animTarget.Play(animClip.name);
			RaiseComplete();
			return;
		}

		if (_vertexAnimator == null)
		{
			_vertexAnimator = GetComponent<VertexAnimator>();
		}
		if (_vertexAnimator != null && VertexAnimationConstants.Instance != null
			&& _vertexAnimator.PlayAnimation(VertexAnimationConstants.Instance.SquishAnimationData))
		{
			if (!_waitingForVertexAnimation)
			{
				_waitingForVertexAnimation = true;
				_vertexAnimator.AnimationFinished += HandleVertexAnimationFinished;
			}
			return;
		}
		RaiseComplete();
	}

	private void HandleVertexAnimationFinished(VertexAnimator animator, VertexAnimationName animationType)
	{
		_waitingForVertexAnimation = false;
		animator.AnimationFinished -= HandleVertexAnimationFinished;
		RaiseComplete();
	}

	private void RaiseComplete()
	{
		if (OnTouchAnimationComplete != null)
		{
			OnTouchAnimationComplete(this);
		}
	}
}
