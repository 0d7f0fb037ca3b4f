/*
 * Moves the object's local position toward positionEnd over animationTime seconds with a quadratic
 * ease-out. Every start and every destroy first drops any running sequence and puts the object
 * back at positionStart, so each run begins from the same spot.
 */
using UnityEngine;

public class BuildingIconDragHintLift : MonoBehaviour 
{
	public float animationTime = 2.0f;
	
	public Vector3 positionStart = new Vector3(0.0f, 0.0f, 0.0f);
	public Vector3 positionEnd = new Vector3(0.0f, 100.0f, 0.0f);
	
	private ZTween.Sequence _sequence;

	#region unity methods

	void OnDestroy()
	{
		KillTweener();
	}

	#endregion

	#region Public methods

	public void StartAnimation()
	{
		KillTweener();

		_sequence = ZTween.CreateSequence(true);
		_sequence.LocalMoveTo(gameObject, positionEnd, animationTime, ZTween.Ease.EaseOutQuad, 0, 
		                     null, null);
	}
	
	public void KillTweener()
	{
		if (_sequence != null)
		{
			_sequence.Reset();
			_sequence = null;
		}
		// This runs even when no sequence exists, so the method also works as a plain position
		// reset.
		ResetPosition();
	}
	
	private void ResetPosition()
	{
		this.transform.localPosition = positionStart;
	}
	#endregion
}
