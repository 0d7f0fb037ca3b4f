/*
 * Plays the clip named _animName on the Animation found under the box instance and calls Finish
 * after _blockingDuration seconds. A negative duration is replaced by the clip's length. Skipping
 * runs the same steps.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>Construction stage for playing a custom animation on the box</summary>
public class PlayBoxAnimationConstructionStage : ConstructionStage
{
	[SerializeField] protected BoxDropConstructionStage _boxDropStage;
	[SerializeField] protected string _animName;
	[Tooltip("If less than 0, blocks for the duration of the animation")]
	[SerializeField] private float _blockingDuration = -1f;

	protected override void OnRun( Dictionary<string, object> runData )
	{
		GameObject boxInstance = _boxDropStage.BoxInstance;
		
		bool didPlay = false;

		if ( boxInstance != null )
		{
			Animation boxAnimController = SVGameObjectUtil.GetComponentInChildren<Animation>( boxInstance );
			AnimationClip animClip = boxAnimController.GetClip( _animName );
			if ( animClip != null )
			{
				didPlay = boxAnimController.Play( animClip.name );
				if ( _blockingDuration < 0f )
				{
					// This overwrites the serialized field, so later runs of this stage reuse the
					// first clip's length.
					_blockingDuration = animClip.length;
				}
			}
		}
		
		if ( !didPlay )
		{
			Debug.LogError( "Failed to find and play animation : " + _animName );
		}

		Invoke("Finish", _blockingDuration);
	}

	protected override void OnSkip()
	{
		OnRun(null);
	}
}
