/*
 * Builds a list of setpiece animations for a building and starts them at random on a repeating
 * timer. Start waits until all entities have loaded. OnLoadComplete then subscribes to neighbour
 * visits, finds the ModelReference and builds one SetpieceAnimation per resolvable id. A single
 * coroutine waits until the model is instantiated and the list is non-empty. After that, each tick
 * it gives every idle animation a random chance to start, unless expansion locking, StopAll or
 * CustomActiveCondition blocks starting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AmbientAnimations : MonoBehaviour {
	/// <summary>
	/// Only checked for IsModelInstantiated, so no animation starts before the building's model
	/// exists.
	/// </summary>
	private ModelReference _buildingIconContainer;
	private List<SetpieceAnimation> _ambientAnimations = new List<SetpieceAnimation>();
	/// <summary>
	/// True while the owning expansion is incomplete; the loop keeps ticking but starts nothing
	/// until HandleExpansionComplete clears it.
	/// </summary>
	private bool _isLocked;
	private IProtoAmbientAnimations _ambientAnimsData;
	/// <summary>
	/// One WaitForSeconds reused for every tick, so the period is fixed per instance once
	/// SetupAmbientAnimationsData runs.
	/// </summary>
	private WaitForSeconds _wait;
	private IEnumerator _coroutine;
    /// <summary>
    /// Cleared by StopAll and set by StartAll; it gates starting only, not the coroutine itself.
    /// </summary>
    private bool _shouldStart = true;
    public CustomActiveConditionDelegate CustomActiveCondition;
    
	#region MonoBehavior interface
    
    public void InitInExpansion(bool isExpansionComplete)
    {
        _isLocked = !isExpansionComplete;
    }

    public void InitInUnplayableExpansion()
    {
        
    }

    public void HandleExpansionComplete()
    {
        _isLocked = false;
    }

    public void SetAmbientAnimationsData(IProtoAmbientAnimations data) {
		_ambientAnimsData = data;
	}

	/// <summary>
	/// Prefers data injected through SetAmbientAnimationsData and falls back to the SVDataScript on
	/// this object; if neither yields data or an id array, the component disables itself.
	/// </summary>
	private void SetupAmbientAnimationsData() {
		if(_ambientAnimsData == null) {
			SVDataScript dataScript = GetComponent<SVDataScript>();
			if(dataScript == null) {
				this.enabled = false;
				return;
			}
			_ambientAnimsData = dataScript.Data as IProtoAmbientAnimations;
		}

		if(_ambientAnimsData == null) {
			this.enabled = false;
			return;
		}
        
        if (_ambientAnimsData.ambientAnimations == null) {
            this.enabled = false;
            return;
        }
        
		for(int i = 0; i < _ambientAnimsData.ambientAnimations.Length; i++) {
			string animationId = _ambientAnimsData.ambientAnimations[i];
			ProtoSetpieceAnimation data = SVProtoDatabase.GetDataByTypeAndId<ProtoSetpieceAnimation>(animationId);
			if(data == null) {
				continue;
			}
            
			// Durations are optional and matched by the id's position: with durations [0, 5], the
			// first animation keeps its own duration and the second is set to 5.
			if(_ambientAnimsData.ambientAnimationDurations != null && i < _ambientAnimsData.ambientAnimationDurations.Length) {
				int duration = _ambientAnimsData.ambientAnimationDurations[i];
				if(duration > 0) {
					data.duration = duration;
				}
			}

			SetpieceAnimation anim = new SetpieceAnimation(gameObject, transform, data, false, false);
			// Each animation gets its own closure, so completion stops exactly the animation that
			// finished.
			anim.SetpieceAnimationCompleteCallback = GetAmbientAnimationCompleteCallback(anim);
			_ambientAnimations.Add(anim);
		}
        
        if (_ambientAnimations == null || _ambientAnimations.Count == 0)
        {
            this.enabled = false;
        }
		
		// Adds 0 to 10 random seconds to the configured interval, e.g. 20 becomes a fixed period
		// between 20 and 30 seconds.
		_wait = new WaitForSeconds(_ambientAnimsData.ambientAnimationInterval + UnityEngine.Random.Range(0f, 10f));

		// OnEnable ran before any data existed, so the loop is started here once setup is done.
		StartUpdate();
	}
	
	//Stops the animation when it is complete
	private SetpieceAnimation.SetpieceAnimationCompleteDelegate GetAmbientAnimationCompleteCallback(SetpieceAnimation anim) {
		return 
			delegate
			{
                anim.StopSetpieceAnimation();
			};
	}

	private void Start() {
		//Wait for everything to finish loading before we attach to UpdateSVAbilityTriggers.
		//Otherwise there can possibly be problems by being connected before another entity
		//has been instantiated.
		if(SVEntityChunkManager.AllEntitiesLoaded) {
			OnLoadComplete();
		} else {
			SVEntityChunkManager.LoadAddedEntitiesComplete += OnLoadComplete;
		}
	}

	private void OnLoadComplete() {
		// Unsubscribing first means setup runs once, whether it was reached directly or through
		// the event.
		SVEntityChunkManager.LoadAddedEntitiesComplete -= OnLoadComplete;
		// Unity's overloaded null check catches an object destroyed before loading finished.
		if(this != null) {
			NeighborVisitManager.OnVisitFriend += OnNeighborVisit;
			_buildingIconContainer = GetComponent<ModelReference>();
			SetupAmbientAnimationsData();
		}
	}

	/// <summary>
	/// Re-enabling restarts the loop; before setup, StartUpdate's data check makes this a no-op.
	/// </summary>
	private void OnEnable() {
		StartUpdate();
	}

	private void OnDestroy() {
		SVEntityChunkManager.LoadAddedEntitiesComplete -= OnLoadComplete;
		NeighborVisitManager.OnVisitFriend -= OnNeighborVisit;
	}
	
	/// <summary>
	/// The visited id is ignored; any friend visit stops every playing animation.
	/// </summary>
	private void OnNeighborVisit(string id)
	{
		foreach(SetpieceAnimation anim in _ambientAnimations)
		{
			if(anim.IsPlaying)
			{
				anim.StopSetpieceAnimation();
			}
		}
	}

	private void StartUpdate() {
		if(_ambientAnimsData != null && _ambientAnimations != null && gameObject.activeInHierarchy) {
			//Stop the running coroutine (if any) and start a new one
			if(_coroutine != null) {
				// Stopping first keeps a repeated StartUpdate from leaving two loops rolling
				// chances together.
				StopCoroutine(_coroutine);
			}
			_coroutine = UpdateCoroutine();
			StartCoroutine(_coroutine);
		}
	}

	private IEnumerator UpdateCoroutine() {
		while(_buildingIconContainer == null || !_buildingIconContainer.IsModelInstantiated || _ambientAnimations == null || _ambientAnimations.Count == 0) {
			yield return _wait;
		}
		
		while(true) {
            if (_shouldStart && !_isLocked)
            {
                if (CustomActiveCondition == null || CustomActiveCondition())
                {
                    for (int i = 0; i < _ambientAnimations.Count; i++)
                    {
                        SetpieceAnimation anim = _ambientAnimations[i];

                        // The chance is a per-tick probability: 0.25 starts an idle animation on
                        // roughly one tick in four.
                        if (Random.Range(0f, 1f) < _ambientAnimsData.ambientAnimationChances[i] && !anim.IsPlaying)
                        {
                            anim.StartSetpieceAnimation();
                        }
                    }
                }
            }

			yield return _wait;
		}
	}
    
    /// <summary>
    /// Running animations stop at once and no new ones start until StartAll, while the coroutine
    /// keeps ticking.
    /// </summary>
    public void StopAll()
    {
        foreach (SetpieceAnimation anim in _ambientAnimations)
        {
            if (anim.IsPlaying)
            {
                anim.StopSetpieceAnimation();
            }
        }

        _shouldStart = false;
    }
    
    public void StartAll()
    {
        _shouldStart = true;
    }

    /// <summary>
    /// A false return skips the whole tick's rolls without stopping animations already playing.
    /// </summary>
    public delegate bool CustomActiveConditionDelegate();
	#endregion
}
