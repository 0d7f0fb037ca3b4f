/*
 * Has the peep act at a numbered slot on another object for the duration the slot set reports,
 * then frees the slot. It can fade the peep in at the start and fade it out over the last half
 * second. Nothing happens without a slot owner.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PIUseSlot : PeepInteraction
{
	protected GameObject _slotOwner;
	protected int _slotNum;
	protected bool _fadeOut;
	protected bool _fadeIn;

	// default slotSet name
	protected string _slotSetName = string.Empty;
	
	public PIUseSlot(GameObject slotOwner, int slotNum, bool fadeOut, bool fadeIn, string slotSetName = "peepSlot")
	{
		_slotOwner = slotOwner;
		_slotNum = slotNum;
		_fadeOut = fadeOut;
		_fadeIn = fadeIn;
		_slotSetName = slotSetName;
	}
	
	public override IEnumerator Run(InteractionController controller)
	{
		PeepInteractionController pic = controller as PeepInteractionController;
		if (_slotOwner != null)
		{
			BehaviorSlotSets slotSets = _slotOwner.GetComponent<BehaviorSlotSets>();
			if (_fadeIn)
			{
				pic.Peep.FadeIn(0.5f);
			}

			float duration = slotSets.BehaveAtSlot(pic.gameObject, _slotNum, _slotSetName);
			
			if (!_fadeOut)
			{
				yield return new WaitForSeconds(duration);
			}
			else
			{
				// Example: a duration of 2 waits 1.5, then fades over 0.5 and waits 0.5. A
				// duration of 0.3 fades over the whole 0.3.
				if (duration > 0.5f)
				{
					yield return new WaitForSeconds(duration - 0.5f);
					duration = 0.5f;
				}
				pic.Peep.FadeOut(duration);
				yield return new WaitForSeconds(duration);
			}

			slotSets.ReleaseSlot(controller.gameObject);
		}		
	}
}
