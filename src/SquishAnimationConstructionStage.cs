/*
 * Plays the vertex animation chosen by _vertexAnimation on the VertexAnimator of the box instance,
 * or on the building's own VertexAnimator when there is no box. It then finishes after the
 * animation's length. If there is no animator or no cached data, or the play call fails, it
 * finishes at once.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>Construction stage for squish, lift, and drop and their corresponding resting animations, finds the necessary animators and makes sure they play for the right duration.</summary>
public class SquishAnimationConstructionStage : ConstructionStage
{
	/// <summary>
	/// The order must match the VERT_DATA array built in Awake, because each enum value is used as
	/// the index into it.
	/// </summary>
	protected enum VertexAnim
	{
		Squish,
		Lift,
		Drop,
		Stretch,
		JumpAnticipation,
		Jump,
		HopAnticipation,
		ConstructionSettle,
		MoveInBounce,
		MoveInSettle,
		CommunitySettle,
		LevelUp
	}

	[SerializeField] protected VertexAnim _vertexAnimation;
	[SerializeField] protected BoxDropConstructionStage _boxDropStage;

	private VertexAnimationData[] VERT_DATA;

	protected override void Awake()
	{
		base.Awake();

		// Cache a version of this data
		if (VertexAnimationConstants.Instance != null)
		{
			// VERT_DATA stays null when the constants instance is missing at Awake, and OnRun then
			// skips the animation and finishes.
			VERT_DATA = new VertexAnimationData[]
			{
				VertexAnimationConstants.Instance.SquishAnimationData,
				VertexAnimationConstants.Instance.LiftAnimationData,
				VertexAnimationConstants.Instance.DropAnimationData,
				VertexAnimationConstants.Instance.StretchAnimationData,
				VertexAnimationConstants.Instance.JumpAnticipationData,
				VertexAnimationConstants.Instance.JumpAnimationData,
				VertexAnimationConstants.Instance.HopAnticipationData,
				VertexAnimationConstants.Instance.ConstructionSettleAnimationData,
				VertexAnimationConstants.Instance.MoveInBounceAnimationData,
				VertexAnimationConstants.Instance.MoveInSettleAnimationData,
				VertexAnimationConstants.Instance.CommunitySettleAnimationData,
				VertexAnimationConstants.Instance.LevelUpAnimationData
			};
		}
	}

	protected override void OnRun( Dictionary<string, object> runData )
	{		
		bool didPlay = false;

		VertexAnimator animator = null;
		if ( _boxDropStage != null && _boxDropStage.BoxInstance != null )
		{
			// Only the box's root object is searched, not its children.
			animator = _boxDropStage.BoxInstance.GetComponent<VertexAnimator>();
		}
		else
		{
			animator = constructableBuilding.gameObject.GetComponent<VertexAnimator>();
		}

		if ( animator != null && VERT_DATA != null )
		{
			// For example, LevelUp has value 11 and reads the last entry, LevelUpAnimationData.
			VertexAnimationData animData = VERT_DATA[(int)_vertexAnimation];
			didPlay = animator.PlayAnimation( animData, true );
			if ( didPlay )
			{
				Invoke( "Finish", animData.LengthSeconds );
			}
		}
		
		if ( !didPlay )
		{
			Finish();
		}
	}
}
