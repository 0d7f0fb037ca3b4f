using System.Collections.Generic;
using UnityEngine;

/// <summary>Construction stage that makes peeps blurt out of a building portal and then resume whatever they were doing before.</summary>
public class ReleasePeepsStage : ConstructionStage
{
	[SerializeField] protected AttractPeepsStage _peepSpawnStage;
	[SerializeField] protected string _animToPlay;
	[SerializeField] protected float _minDuration;
	[SerializeField] protected float _maxDuration;

	protected override void OnRun( Dictionary<string, object> runData )
	{
		List<PeepInteractionController> pics = _peepSpawnStage.GetPeepInteractionControllers();

		for (int i = 0; i < pics.Count; i++)
		{
			PeepInteractionController pic = pics[i];
			// Controllers that are null or destroyed are skipped.
			if (pic != null && pic.gameObject != null)
			{
				// Each peep animates for a random time between _minDuration and _maxDuration, then
				// walks off through the queued PIWalkTo.
				pic.RunInteraction(new PIAnimate(_animToPlay, Random.Range(_minDuration, _maxDuration)), null, true);
				pic.EnqueueInteraction(new PIWalkTo(null, null));
			}
		}

		// The stage does not wait for the peeps.
		Finish();
	}
}
