/*
 * Raises the static MoveInToBuilding event, plays the doorbell sound when the building's data is a
 * ProtoHouse that has one set, and finishes at once. Destruction also runs OnFinish.
 */
using UnityEngine;
using System.Collections.Generic;

public class PeepMoveInConstructionStage : ConstructionStage 
{
    public delegate void MoveInHandler(PeepMoveInConstructionStage stage);
	public static event MoveInHandler MoveInToBuilding;

	protected override void OnRun( Dictionary<string, object> runData )
	{
		if (MoveInToBuilding != null)
		{
			MoveInToBuilding(this);
		}

		ProtoHouse house = constructableBuilding.GetComponent<SVDataScript>().Data as ProtoHouse;
		if ( house != null && !string.IsNullOrEmpty( house.doorbellSound ) )
		{
			// play doorbell sound
			SVSoundManager.Instance.PlaySoundEvent( house.doorbellSound, gameObject, 0f );
		}

		Finish();
	}

	private void OnDestroy()
	{
		OnFinish();
	}
}
