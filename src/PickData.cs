/*
 * Describes one pick: the pick to show, its priority, its gating by display mode and building
 * state, and its in and out animations. CompareTo orders entries by ascending priority. IsInMode
 * finds the first ModeState whose mode mask overlaps the given mode and returns its index, which
 * IsInState uses to test the building-state mask with either all-bits or any-bit matching. A null
 * modeStates passes both checks. SpawnPick swaps the pick reference for an inactive spawned copy
 * and registers this data with the display.
 */
using System;
using UnityEngine;

[Serializable]
public class PickData : IComparable<PickData> {
	public string name;
	
	[Serializable]
	public class ModeState {
		[EnumMask]
		public PickDisplay.MODE requiredMode = PickDisplay.MODE.DEFAULT;
		[EnumMask]
		public BuildingState requiredState = (BuildingState)(-1);
	}
	
	public SVGuitarPick pick;
	public int priority;
	[SerializeField] public ModeState[] modeStates;
	public float cycleSeconds;
	public PickDisplay.ShowPickCheck shouldShowPick;
	public bool requiresManualActivation;
	public bool visitEnabled;
	public bool useANDForRequiredState;
	public bool disableCollider;
	public string flag;
	
	public string inAnimation;
	public string outAnimation;
	
	public void RaiseUpdatePick() {
		if (OnUpdate != null) {
			OnUpdate(pick);
		}
	}

	public SVGuitarPick SpawnPick(PickDisplay pd) {
		var parentTransform = pd.gameObject.transform;
		var sampleGameObj = pick.gameObject;
		var spawnedPick = SVGuitarPickManager.Instance.SpawnCustomPick(parentTransform, 10f, null, sampleGameObj, true);
		
		// On failure the error is logged and pick keeps its template reference.
		if (spawnedPick == null || spawnedPick.gameObject == null) {
			Debug.LogError("Failed to properly construct pick, from: " + pick.name + ". Got: " + spawnedPick);
			return null;
		}
		pick = spawnedPick;
		pick.gameObject.SetActive(false);

		if (pd != null) {
			pd.AddPickData(this);
		}
		return pick;
	}
	
	/// <summary>
	/// modeStates is shared with the new object, not duplicated. shouldShowPick,
	/// requiresManualActivation, visitEnabled and OnUpdate subscribers are not carried over.
	/// </summary>
	public PickData CopyData(bool copyPickReference = false) {
		var data = new PickData();
		data.name = this.name;
		data.pick = copyPickReference ? this.pick : null;
		data.priority = this.priority;
		data.modeStates = this.modeStates;
		data.cycleSeconds = this.cycleSeconds;
		data.useANDForRequiredState = this.useANDForRequiredState;
		data.disableCollider = this.disableCollider;
		data.inAnimation = this.inAnimation;
		data.outAnimation = this.outAnimation;
		data.flag = this.flag;
		return data;
	}
	
	public event PickDisplay.UpdatePickHandler OnUpdate;

	public int CompareTo(PickData other) {
		return this.priority.CompareTo(other.priority);
	}
	
	public bool IsInState(BuildingState state, int index) {
		if (modeStates == null) {
			return true;
		} else {
			// The -1 index returned by a failed IsInMode lands here and yields false.
			if (index < 0 || index >= modeStates.Length) {
				return false;
			} else {
				var requiredState = modeStates[index].requiredState;
				var stateOK = requiredState == (BuildingState)(-1);
				bool foundState = false;
				
				if (useANDForRequiredState) {
					// With a required mask of 0b0110 and a state of 0b0010, all-bits matching
					// gives false and any-bit matching gives true.
					foundState = (requiredState & state) == requiredState;
				} else {
					foundState = (requiredState & state) != 0;
				}
				
				return stateOK || foundState;
			}
		}
	}		
	
	public bool IsInMode(PickDisplay.MODE mode, out int index) {
		index = -1;
		
		if (modeStates == null) {
			return true;
		} else {
			for (int i = 0; i < modeStates.Length; ++i) {
				if ((modeStates[i].requiredMode & mode) != 0) {
					index = i;
					return true;
				}
			}
		}
		
		return false;
	}	
}
