/*
 * Plays a city project's setpiece animations one after another and locks road editing under the
 * project's obstruction while they run. Init builds one SetpieceAnimation per data entry, rotates
 * the obstruction to match the orientation and raises the static created event. A frame later,
 * Init makes the street tiles under the obstruction non-editable. StartCityProjectAnimation must
 * follow Init. Each setpiece's completion callback advances to the next, and after the last one
 * CleanUp stops everything, restores road editing and raises the ended event.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CityProjectAnimation : MonoBehaviour
{
	private List<SetpieceAnimation> _setpieceAnimations = new List<SetpieceAnimation>();
	/// <summary>
	/// Index of the next setpiece to start, not the one playing; TriggerCurrentSetpieceAnimation
	/// post-increments it.
	/// </summary>
	private int _currentSetpieceIndex = 0;

	private SetpieceAnimation _currentSetpieceAnimation = null;
	
	private WorldCell? vehicleStartCell;
	private WorldCell? vehicleEndCell;
	
	private Action _cityProjectAnimationCompletedCallback = null;
	
	public bool IsHorizontalOrientation { get; private set; }
	public SVObstruction Obstruction { get; private set; }
	
	public static Action<CityProjectAnimation> CityProjectAnimationCreated;
	public static Action<CityProjectAnimation> CityProjectAnimationEnded;

	public void Init(GameObject targetBuilding, ProtoSetpieceAnimation[] setpieceAnimationData, bool horizontal, WorldCell? vehicleStartCell = null, WorldCell? vehicleEndCell = null)
	{
		IsHorizontalOrientation = horizontal;
		Obstruction = this.gameObject.GetComponentInChildren<SVObstruction>();
		this.vehicleStartCell = vehicleStartCell;
		this.vehicleEndCell = vehicleEndCell;
		
		if(setpieceAnimationData != null)
		{
			for (int i = 0, count = setpieceAnimationData.Length; i < count; ++i)
			{
				SetpieceAnimation setpieceAnimation = new SetpieceAnimation(targetBuilding, this.gameObject.transform, setpieceAnimationData[i], true, true);

				_setpieceAnimations.Add(setpieceAnimation);
			}
		}
		
		if (Obstruction != null)
		{
			//SVObstruction is rotated by 90 degrees if shown horizontally
			Obstruction.SetIsRotated(!IsHorizontalOrientation);
		}

		if (CityProjectAnimationCreated != null)
		{
			CityProjectAnimationCreated(this);
		}

		// Road tiles under the obstruction stay locked until CleanUp re-enables them.
		StartCoroutine(DelayedEnableRoadEditingUnderObstruction(false));
	}
	
	public void StartCityProjectAnimation(Action animationCompletedCallback = null)
	{
		_currentSetpieceIndex = 0;
		_cityProjectAnimationCompletedCallback = animationCompletedCallback;
		TriggerCurrentSetpieceAnimation();
	}
	
	private void TriggerCurrentSetpieceAnimation()
	{
		if (_currentSetpieceIndex < _setpieceAnimations.Count)
		{
			// The previous setpiece is stopped only when it cannot play through; otherwise it
			// keeps running alongside the next one.
			if (_currentSetpieceAnimation != null && !_currentSetpieceAnimation.CanPlayThrough())
			{
				_currentSetpieceAnimation.StopSetpieceAnimation();
			}
			
			_currentSetpieceAnimation = _setpieceAnimations[_currentSetpieceIndex++];
			
			// Every setpiece gets the same vehicle cells and the overall completion callback,
			// which this class passes on rather than invoking itself.
			_currentSetpieceAnimation.VehicleAnimParams = new SetpieceAnimation.VehicleAnimationParams(vehicleStartCell, vehicleEndCell, _cityProjectAnimationCompletedCallback);
			
			// Chains playback: when this setpiece completes it calls back here to start the next
			// one. With three setpieces, the fourth call finds index 3 equal to Count and runs
			// CleanUp.
			_currentSetpieceAnimation.SetpieceAnimationCompleteCallback += TriggerCurrentSetpieceAnimation;
			_currentSetpieceAnimation.StartSetpieceAnimation();
		}
		else
		{
			CleanUp();
		}
	}
	
	public void CleanUp()
	{
		// Stops every setpiece, including ones still playing through, then empties the list, so a
		// later StartCityProjectAnimation goes straight to CleanUp.
		for(int i = 0, count = _setpieceAnimations.Count; i < count; ++i)
		{
			_setpieceAnimations[i].StopSetpieceAnimation();
			_setpieceAnimations[i] = null;
		}
		
		_setpieceAnimations.Clear();
		
		EnableRoadEditingUnderObstruction(true);

		if (CityProjectAnimationEnded != null)
		{
			CityProjectAnimationEnded(this);
		}
	}

	//If the obstruction is blocking the road, make the road not editable until the project animation is complete. This prevents
	//road planners from showing up under obstructions during project anim.
	private void EnableRoadEditingUnderObstruction(bool enabled)
	{
		if (Obstruction != null)
		{
			WorldCellManager worldCellManager = WorldCellManager.Instance;
			foreach(WorldCell worldCell in worldCellManager.GetWorldCellsUnderObstruction(Obstruction))
			{
				StreetTile roadPart = worldCellManager.GetStreetTile(worldCell);
				if(roadPart)
				{
					roadPart.IsEditable = enabled;
				}
			}
		}
	}

	private System.Collections.IEnumerator DelayedEnableRoadEditingUnderObstruction(bool enabled)
	{
		yield return 0;// Wait one frame for all of the objects to initialize
		EnableRoadEditingUnderObstruction(enabled);
	}
}
