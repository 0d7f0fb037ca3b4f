/*
 * Plays a setpiece animation with peeps placed at the target's children named "peepSlot_…". Before
 * the animation starts, the data's peep list is swapped for one built from those children, and
 * afterwards the original list is put back. For example, a child named "peepSlot_sit_bench2"
 * splits into "sit" and "bench2", joins as "sit_bench2" and has its trailing digits stripped to
 * the mapping "sit_bench". Each slot gets a random peep that stays in place. Starting an animation
 * stops the previous one.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

/// <Summary>
/// Spawns peeps based on artists naming.
/// </Summary>
public class LandmarkPeepAnimator : MonoBehaviour
{
	private const string STEM = "peepSlot";
	/// <summary>
	/// Chunks from this index on are re-joined onto chunks[1] to rebuild the mapping name.
	/// </summary>
	private const int MAPPING_INDEX = 2;
	private static char[] PEEP_DELIM = new char[] {'_'};
	
	private SetpieceAnimation _currentAnimation;
	private Transform _target;
	private ProtoSetpiecePeepAnimation[] _oldAnimations;
	private Regex _stripFinalNumbers;
	private bool _init;
	
	// Init regular expression.
	private void Init()
	{
		// Matches the run of digits at the end, so numbered slots share one mapping name.
		string pattern = "[0-9]+$";
		_stripFinalNumbers = new Regex(pattern);	
	
		_init = true;
	}
	
	public void StartAnimation(ProtoSetpieceAnimation animationData, Transform target)
	{
		if(animationData == null || target == null)
		{
			return;
		}
		
		if(!_init)
		{
			Init();
		}
		
		_target = target;
		
		StopAnimation();
		
		// We need to make the default peeps, let the setpiece animation controller do its thing,
		// and then remove all the cameos we've created.
		ApplyAnimationOverrides(animationData);
		_currentAnimation = new SetpieceAnimation(this.gameObject, _target, animationData, false, true);
		_currentAnimation.StartSetpieceAnimation();
		// Restores the original array on the same data object right after the start, so later
		// users of this data see it unchanged.
		RevertAnimationOverrides(animationData);
	}
	
	public void StopAnimation()
	{
		if(_currentAnimation != null)
		{
			_currentAnimation.StopSetpieceAnimation();
			_currentAnimation = null;
		}
	}
	
	private void ApplyAnimationOverrides(ProtoSetpieceAnimation animationData)
	{
		if(animationData != null)
		{
			List<ProtoSetpiecePeepAnimation> animList = new List<ProtoSetpiecePeepAnimation>(0);
			
			foreach (Transform child in _target)
			{
				string[] chunks = child.name.Split(PEEP_DELIM);
				// Children whose first underscore-separated part is not exactly STEM, or that have
				// no second part, are ignored.
				if (chunks == null || chunks.Length < 2 || chunks[0] != STEM)
				{
					continue;
				}
				
				ProtoSetpiecePeepAnimation curAnimation = new ProtoSetpiecePeepAnimation();
				
				curAnimation.peepPrefabName = PeepManager.Instance.GetRandomPeepData(null).id;
				
				string mapping = chunks[1];
				for(int i = MAPPING_INDEX; i < chunks.Length; i++)
				{
					mapping = mapping + "_" + chunks[i];
				}
				
				mapping = _stripFinalNumbers.Replace(mapping, string.Empty);
				
				curAnimation.peepAnimationMappingName = mapping;
				curAnimation.peepSpawnLocatorName = child.name;
				curAnimation.peepTarget = SetpiecePeepAnimationPeepTarget.STATIONARY;
				animList.Add(curAnimation);
			}
			
			_oldAnimations = animationData.peepAnimations;
			animationData.peepAnimations = animList.ToArray();
		}
	}
	
	private void RevertAnimationOverrides(ProtoSetpieceAnimation animationData)
	{
		// Relies on ApplyAnimationOverrides having saved _oldAnimations just before, so the two
		// calls must stay paired.
		animationData.peepAnimations = _oldAnimations;
		_oldAnimations = null;
	}
}
