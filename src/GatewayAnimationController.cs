/*
 * Drives the gateway's visuals by swapping which set of prop models is instantiated under this
 * object, running a data-driven setpiece animation for the timer and wait-for-tap states, and
 * spawning effects for the wait-for-tap transition and the unlock moment. SetVisualState is the
 * entry point for state changes: it stops any running setpiece, shows one prop set while
 * destroying the other, and records the new state. The animation node and the two effect node
 * objects are created from their prefabs on first need, then kept and reused as parents for
 * animations and effects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Wellezo.Dravalin.Diagnostics;

public class GatewayAnimationController : MonoBehaviour {

	#region Serialized Fields
	[SerializeField]
	protected GameObject[] _lockedPropsFBXs;
	/// <summary>
	/// Filled from _lockedPropsFBXs by ShowModels and set back to null by HideModels, so null means
	/// the locked props are not currently shown.
	/// </summary>
	private GameObject[] _lockedPropsInstances;

	[SerializeField]
	protected GameObject[] _unlockedPropsFBXs;
	private GameObject[] _unlockedPropsInstances;

	[SerializeField]
	protected GameObject _animationNodePrefab;

	[SerializeField]
	protected string _inProgressSetpieceAnimId;
	[SerializeField]
	protected string _waitForTapSetpieceAnimId;

	[SerializeField]
	protected GameObject _waitForTapTransitionPrefab;
	[SerializeField]
	protected GatewayVFX[] _waitForTapTransitionVFX;

	[SerializeField]
	protected GameObject _unlockMomentNodePrefab;
	[SerializeField]
	protected GatewayVFX[] _unlockMomentVFX;
	#endregion

	#region Private Members
	/// <summary>
	/// Holds the one running setpiece so it can be stopped before a state change or before another
	/// setpiece starts.
	/// </summary>
	private SetpieceAnimation _currentAnimation;

	private GameObject _animationNodes;
	private GameObject _transitionVfxNodes;
	private GameObject _unlockVfxNodes;

	/// <summary>
	/// Stays UNINITIALIZED until the first accepted SetVisualState call, which is what
	/// IsVisualStateInitialized reports.
	/// </summary>
	private GatewayVisualState _currentVisualState = GatewayVisualState.UNINITIALIZED;
	#endregion

	
	// Use this for initialization
	void Awake () {
		_currentVisualState = GatewayVisualState.UNINITIALIZED;
	}
	
	public bool IsVisualStateInitialized() {
		return (_currentVisualState != GatewayVisualState.UNINITIALIZED);
	}

	public void SetVisualState(GatewayVisualState newVisualState) {
		// Repeating the current state is ignored, so props are not rebuilt and a running setpiece
		// is not restarted; UNINITIALIZED is refused, so it only holds before the first state is
		// set.
		if(newVisualState == _currentVisualState || newVisualState == GatewayVisualState.UNINITIALIZED) {
			return;
		}

		// Stopping first means LOCKED and UNLOCKED end with no setpiece running, while the two
		// animated states start a fresh one below.
		StopSetpieceAnimation();

		switch(newVisualState) {
			case GatewayVisualState.LOCKED: {
				ShowModels(ref _lockedPropsInstances, _lockedPropsFBXs);
				HideModels(ref _unlockedPropsInstances);
			}
			break;

			case GatewayVisualState.TIMER_IN_PROGRESS: {
				ShowModels(ref _lockedPropsInstances, _lockedPropsFBXs);
				HideModels(ref _unlockedPropsInstances);
				PlaySetpieceAnimation(_inProgressSetpieceAnimId);
			}
			break;
				
			case GatewayVisualState.WAIT_FOR_TAP: {
				ShowModels(ref _unlockedPropsInstances, _unlockedPropsFBXs);
				HideModels(ref _lockedPropsInstances);
				PlaySetpieceAnimation(_waitForTapSetpieceAnimId);
			}
			break;

			case GatewayVisualState.UNLOCKED: {
				ShowModels(ref _unlockedPropsInstances, _unlockedPropsFBXs);
				HideModels(ref _lockedPropsInstances);
			}
			break;
		}

		_currentVisualState = newVisualState;
	}

	public void PlayWaitForTapTransitionAnimation() {
		PlayVFX(_waitForTapTransitionVFX, _waitForTapTransitionPrefab, ref _transitionVfxNodes);
	}

	public void PlayUnlockAnimation() {
		PlayVFX(_unlockMomentVFX, _unlockMomentNodePrefab, ref _unlockVfxNodes);
	}
	
	private void ShowModels(ref GameObject[] instances, GameObject[] prefabObjects) {
		// Existing instances are kept, so showing a set that is already shown does nothing; an
		// empty FBX array makes InstantiatePrefabs return null, leaving the set unshown.
		if(instances == null && prefabObjects != null) {
			instances = InstantiatePrefabs(prefabObjects);
		}
	}

	private void HideModels(ref GameObject[] instances) {
		if(instances != null) {
			DestroyGameObjects(instances);
			// Clearing the reference lets a later ShowModels build the set again.
			instances = null;
		}
	}

	private GameObject[] InstantiatePrefabs(GameObject[] prefabObjects) {
		GameObject[] instances = null;

		// A null or empty array yields null rather than an empty array; null entries leave null
		// slots after an error is logged.
		if(prefabObjects != null && prefabObjects.Length > 0) {
			instances = new GameObject[prefabObjects.Length];
			for(int i = 0; i < prefabObjects.Length; i++) {
				instances[i] = InstantiatePrefab( prefabObjects[i] );
			}
		}

		return instances;
	}

	private GameObject InstantiatePrefab(GameObject prefab) {
		GameObject instance = null;

		if(prefab != null) {
			instance = (GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity);
			instance.transform.parent = this.transform;
		} else {
			Debug.LogError("Null prefab detected in fbx array on game object " + gameObject.name + "! Please fix any empty references.");
		}

		return instance;
	}

	private void DestroyGameObjects(GameObject[] toDestroy) {
		if(toDestroy != null) {
			foreach(GameObject go in toDestroy) {
				if(go != null) {
					Object.Destroy(go);
				}
			}
		}
	}

	private void PlaySetpieceAnimation(string animationDataId) {
		// Only one setpiece runs at a time; any earlier one is stopped before the new id is looked
		// up.
		StopSetpieceAnimation();

		if(_animationNodes == null) {
			_animationNodes = InstantiatePrefab(_animationNodePrefab);
		}

		// The inspector id is resolved through the proto database; an unknown id logs an error and
		// leaves no animation running.
		ProtoSetpieceAnimation animData = SVProtoDatabase.GetDataByTypeAndId<ProtoSetpieceAnimation>(animationDataId);
		if (animData != null) {
			_currentAnimation = new SetpieceAnimation(gameObject, _animationNodes.transform, animData);
			_currentAnimation.StartSetpieceAnimation();
		}
		else {
			Debug.LogError("Couldn't find a ProtoSetpieceAnimation with id " + animationDataId + "! Please fix references on " + gameObject.name + " to point to a valid object.");
		}
	}

	private void StopSetpieceAnimation() {
		if(_currentAnimation != null) {
			_currentAnimation.StopSetpieceAnimation();
			_currentAnimation = null;
		}
	}

	private void PlayVFX(GatewayVFX[] vfxToPlay, GameObject vfxNodePrefab, ref GameObject nodeInstance) {
		// With no effects configured, the node prefab is never instantiated.
		if(vfxToPlay == null || vfxToPlay.Length == 0) {
			return;
		}

		// The node object is kept in the caller's field, so repeated plays reuse the same node
		// hierarchy and add new effect instances each time.
		if(nodeInstance == null) {
			nodeInstance = InstantiatePrefab(vfxNodePrefab);
		}

		if(nodeInstance != null) {
			foreach(GatewayVFX vfxData in vfxToPlay ) {
				if(vfxData != null && vfxData.vfxPrefab != null) {
					// Each effect gets its own coroutine, so every delay counts from this call:
					// delays of 0.5 and 1.0 seconds spawn effects at 0.5 and 1.0 seconds, not at
					// 0.5 and 1.5.
					StartCoroutine( DelayedPlayVFX(vfxData, nodeInstance.transform) );
				} else {
					Debug.LogError("Null VFX object found in game object " + gameObject.name + "! Please fix any null references");
				}
			}
		}
	}

	private IEnumerator DelayedPlayVFX(GatewayVFX vfxToPlay, Transform nodeContainer) {
		// The parent node is looked up by name under the node container before waiting; if it is
		// missing, nothing is spawned for this effect.
		Transform vfxParent = nodeContainer.FindChild(vfxToPlay.parentNodeName);
		if(vfxParent != null) {
			yield return new WaitForSeconds(vfxToPlay.vfxSpawnDelaySeconds);

			GameObject newVfx = GameObject.Instantiate(vfxToPlay.vfxPrefab) as GameObject;
			newVfx.transform.parent = vfxParent;
			// Zeroing the local position after parenting places the effect exactly at the named
			// node.
			newVfx.transform.localPosition = Vector3.zero;
		} else {
			Debug.LogError("Couldn't find node with name " + vfxToPlay.parentNodeName + "! Please check for misspellings on " + gameObject.name);
		}
	}
}
