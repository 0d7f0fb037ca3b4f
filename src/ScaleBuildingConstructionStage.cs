using UnityEngine;
using System.Collections.Generic;

/// <summary>construction stage responsible for scaling the building.</summary>
public class ScaleBuildingConstructionStage : ConstructionStage
{
	[SerializeField] protected bool _blocking = false;
	[SerializeField] protected ScaleData[] _scaleOperations;
	private ZTween.Sequence _tweener = null;

	[System.Serializable]
	protected class ScaleData 
	{
		public Vector3 startScale = Vector3.one; //Can be Vector.zero or any number
		public Vector3 endScale = Vector3.one; //Will probably have a value other than Vector.zero or any number, depending on how you want to scale your object
		public float duration = 1.0f;
	}

	protected override void OnRun(Dictionary<string, object> runData)
	{
		RunScaleOperation(0);
	}

	/// <summary>
	/// Each operation snaps to startScale and then tweens linearly to endScale. When blocking, each
	/// finished tween starts the next one and the last one finishes the stage. When not blocking,
	/// only operation 0 runs. _scaleOperations must not be empty.
	/// </summary>
	private void RunScaleOperation(int operation)
	{	
		ScaleData scaleData = _scaleOperations[operation];
		constructableBuilding.transform.localScale = scaleData.startScale;

		_tweener = ZTween.CreateSequence(true);
		_tweener.ScaleTo(constructableBuilding.gameObject, scaleData.endScale, scaleData.duration, ZTween.Ease.Linear, 0.0f, (data) =>
		{
			if(_blocking)
			{
				if(operation == _scaleOperations.Length - 1) {
					Finish();
				}
				else
				{
					RunScaleOperation(operation + 1);
				}
			}
		},
		null);

		if(_blocking == false) {
			Finish();
		}
	}

	protected override void OnFinish()
	{
		// Jumps to the last operation's end scale. The non-blocking path reaches this just after
		// the first tween starts.
		constructableBuilding.gameObject.transform.localScale = _scaleOperations[_scaleOperations.Length - 1].endScale;
	}

	private void OnDestroy()
	{
		// Stops the sequence from driving a destroyed building.
		if (_tweener != null)
		{
			_tweener.Reset();
		}
	}
}
