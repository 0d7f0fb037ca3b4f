using System.Collections.Generic;
using UnityEngine;

/// <summary>Construction stage for spawning an instance of a specified prefab, for when the building itself will not drop from the sky but where a placeholder is still needed.</summary>
public class SpawnPrefabConstructionStage : BoxDropConstructionStage
{
	[SerializeField] protected GameObject _rectBoxPrefab;

	protected override void OnRun( Dictionary<string, object> runData )
	{
		SpawnBox();

		Finish();
	}

	protected override void SpawnBox()
	{
		// Created as a child of this stage, then reparented under the construction sequence
		// instance.
		BoxInstance = NGUITools.AddChild( this.gameObject, _rectBoxPrefab );
		Transform boxTransform = BoxInstance.transform;
		boxTransform.parent = this.constructableBuilding.ConstructionSequenceInstance.transform;
	}

	protected override void OnSkip()
	{
		// A skip still spawns the box, so later stages reading BoxInstance find one.
		OnRun(null);
	}
}
