/*
 * Plays named animation mappings, each holding clips, through an OptimizedAnimator or an Animation
 * component, and adds the props, sounds and VFX that a mapping asks for. Start registers the
 * mapped clips and writes sound and VFX events into them, which callback components on the
 * animated object handle at play time. PlayAnimation picks a clip index, PlayAnimationClipAtIndex
 * swaps props and effects, and PlayClip plays the clip. Clip names and root motion data are cached
 * statically and shared by all instances.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// Do not alter order!
public class PeepAnimationController : MonoBehaviour
{
	/// <summary>
	/// Searched by mappingId. _currentMapping stores an index into this list.
	/// </summary>
	[SerializeField]
	public List<AnimationMapping> _animationMappings;
	
	// Support both normal animation component and baked out optimized controller
	[SerializeField]
	protected Animation _animationComp;
	[SerializeField]
	protected OptimizedAnimator _optAnimator;
	
	/// <summary>
	/// Holds effects spawned by the VFX callback, keyed by a tag built from the event's VFX index.
	/// Each entry holds the spawned object and all its descendants.
	/// </summary>
	[HideInInspector]
	public SODictionary<GameObject[]> _currentMappingVFXGameObjects = new SODictionary<GameObject[]>();
	
	private int _currentMapping = -1;
	private List<GameObject> _currentMappingPropGameObjects = new List<GameObject>();
	
	private Transform _rootMotionBone;
	private bool _isInitialized;
	public string rootMotionBoneName = "Peep_RIG";
	
	public Transform RootMotionBone
	{
		get { return _rootMotionBone; }
	}
	
	/// <summary>
	/// Only the Animation path in PlayClip assigns this clip. Playback through the
	/// OptimizedAnimator leaves it unchanged.
	/// </summary>
	public AnimationClip CurrentAnimationClip 
	{ 
		get { return _animationComp.clip; } 
	}

	public bool IsInitialized
	{
		get { return _isInitialized; }
	}

	void Awake()
	{
		_isInitialized = false;
	}

	void Start()
	{
		// A component assigned in the inspector is kept; otherwise the first Animation found in
		// the children is used.
		if(_animationComp == null)
		{
			_animationComp = SVGameObjectUtil.GetComponentInChildren<Animation>(gameObject);
		}

		if(_animationComp == null)
		{
			Debug.LogError("Animation component is null!!! on: " + gameObject.name);
		}
		
		if (_optAnimator == null)
		{
			_optAnimator = GetComponent<OptimizedAnimator>();
		}
		
		_rootMotionBone = SVGameObjectUtil.GetChildTransformByName(gameObject.transform, rootMotionBoneName);
		
		// Each clip is added under its cached name so that PlayClip and GetRootMotionData can look
		// it up by that name.
		foreach(AnimationMapping mapping in _animationMappings)
		{
			foreach(AnimationClip clip in mapping.animationClips)
			{
				AddAndSetupClipFromMappingEntry(mapping, clip);
			}
		}

		_isInitialized = true;
	}

	/// <summary>
	/// Adds one clip to the Animation component. For mappings with sounds or VFX, it makes sure the
	/// matching callback component exists on the animated object and writes trigger and cancel
	/// events into the clip itself. A trigger event already on the clip, added earlier by this or
	/// another controller, means that kind is skipped entirely, even for entries not yet on it.
	/// </summary>
	void AddAndSetupClipFromMappingEntry(AnimationMapping mapping, AnimationClip clip)
	{
		string clipName = GetClipNameFromCache (clip);
		_animationComp.AddClip(clip, clipName);
		
		// process sounds
		if(mapping.animationSound.Count > 0)
		{
			GameObject attachTarget = _animationComp.gameObject;
			if(attachTarget != null)
			{
				SVGameObjectHelper.GetOrAddComponent<PeepAnimationControllerSoundCallback>(attachTarget);
				bool hasSoundEventOnClip = hasAnimationEventOfType(clip, "PeepAnimationControllerTriggerSoundCallback");
				if(!hasSoundEventOnClip)
				{
					// first pass just make sure one without a sound ID is attached to the correct target object, else the sound fails when it traverses up the hierarchy!
					foreach(AnimationMappingSound animationSound in mapping.animationSound)
					{
						if(!string.IsNullOrEmpty(animationSound.soundName))
						{
							// normal start callback event
							AnimationEvent aeTrigger = new AnimationEvent();
							aeTrigger.functionName = "PeepAnimationControllerTriggerSoundCallback";
							aeTrigger.stringParameter = animationSound.soundName;
							aeTrigger.time = animationSound.delayToStart;
							clip.AddEvent(aeTrigger);
							
							// normal end callback event
							AnimationEvent aeCancel = new AnimationEvent();
							aeCancel.functionName = "PeepAnimationControllerCancelSoundCallback";
							aeCancel.stringParameter = animationSound.soundName;
							aeCancel.floatParameter = animationSound.fadeTime;

							// A delayToEnd of 0 or less stops the sound at the clip's end.
							if (animationSound.delayToEnd > 0)
							{
								aeCancel.time = animationSound.delayToEnd;
							}
							else
							{
								aeCancel.time = clip.length;	
							}
							
							clip.AddEvent(aeCancel);
						}
					}
				}
			}
		}
		
		// process VFX.
		if(mapping.animationVFX.Count > 0)
		{
			GameObject attachTarget = _animationComp.gameObject;
			if(attachTarget != null)
			{
				SVGameObjectHelper.GetOrAddComponent<PeepAnimationControllerVFXCallback>(attachTarget);
				bool hasVFXEventOnClip = hasAnimationEventOfType(clip, "PeepAnimationControllerTriggerVFXCallback");
				if(!hasVFXEventOnClip)
				{
					for (int vfxIndex = 0; vfxIndex < mapping.animationVFX.Count; vfxIndex++)
					{
						AnimationMappingVFX animationVfx = mapping.animationVFX[vfxIndex];
												
						// normal start callback event
						AnimationEvent aeTrigger = new AnimationEvent();
						aeTrigger.functionName = "PeepAnimationControllerTriggerVFXCallback";
						aeTrigger.stringParameter = animationVfx.attachmentJointName;
						aeTrigger.time = animationVfx.delayToStart;
						aeTrigger.objectReferenceParameter = animationVfx.vfxPrefab;
						// The index links a trigger to its cancel. The VFX callback turns it into
						// the tag under which the effect is stored and later found.
						aeTrigger.intParameter = vfxIndex;
						
						clip.AddEvent(aeTrigger);
						
						// normal end callback event
						AnimationEvent aeCancel = new AnimationEvent();
						aeCancel.functionName = "PeepAnimationControllerCancelVFXCallback";
						
						if (animationVfx.delayToEnd > 0)
						{
							aeCancel.time = animationVfx.delayToEnd;
						}
						else
						{
							aeCancel.time = clip.length;	
						}
						aeCancel.intParameter = vfxIndex;
						
						clip.AddEvent(aeCancel);
					}
				}
			}
		}
	}

	/// <summary>
	/// Shared by every controller, so each clip's name is read once and reused.
	/// </summary>
	private static Dictionary<AnimationClip, string> clipNameCache = new Dictionary<AnimationClip, string>();

	private static string GetClipNameFromCache(AnimationClip clip)
	{
		if (clip == null)
		{
			Debug.LogError("GetClipNameFromCache: null AnimationClip");
			return null;
		}
		
		string result;
		if (!clipNameCache.TryGetValue(clip, out result))
		{
			clipNameCache[clip] = result = clip.name;
		}

		return result;
	}
	
	// make sure we don't attach multiple copies of the same event type to a single clip
	bool hasAnimationEventOfType(AnimationClip clip, string name)
	{
		AnimationEvent[] events = clip.events;
		foreach(AnimationEvent ae in events)
		{
			if (ae.functionName == name)
			{
				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Describes one clip's root motion: the root bone's start and end local positions, the forward
	/// distance along z, and that distance per second of clip length.
	/// </summary>
	public struct AnimClipData
	{
		public float motionEndDistance;
		public float averageSpeed;
		public Vector3 startPoint;
		public Vector3 endPoint;
	}
	/// <summary>
	/// Static and keyed by clip, so the first controller to measure a clip fixes the result for all
	/// controllers.
	/// </summary>
	private static Dictionary<AnimationClip, AnimClipData> clipData = new Dictionary<AnimationClip, AnimClipData>();
	
	/// <summary>
	/// Samples the clip at normalized time 0 and 0.999 and reads the root bone's local position at
	/// each. It then puts the state back and samples again. Example: start z 0, end z 1.5 and
	/// length 1.2 give a distance of 1.5 and a speed of 1.25. A null clip returns a zeroed struct.
	/// </summary>
	public AnimClipData GetRootMotionData(AnimationClip clip)
	{
		if (clip == null)
		{
			Debug.LogError("PeepAnimationController.GetRootMotionData: null animation clip for " + name);
			return new AnimClipData();
		}

		if(!clipData.ContainsKey(clip))
		{
			AnimClipData rootMotionData = new AnimClipData();
			
			string name = GetClipNameFromCache(clip);
			
			AnimationState state = _animationComp[name];
			float oldWeight = state.weight;
			float oldNormalizedTime = state.normalizedTime;
			bool oldEnabled = state.enabled;
			state.enabled = true;
			state.weight = 1;
			state.normalizedTime = 0f;
			
			// Sample the animation at the start position
			_animationComp.Sample();
			rootMotionData.startPoint = _rootMotionBone.localPosition;		
			
			state.normalizedTime = 0.999f;		
			_animationComp.Sample();			
			rootMotionData.endPoint = _rootMotionBone.localPosition;
			
			// Taking the Z value because for our purposes this is most likely forward.
			// Maybe another option we could look at is X as we don't want strafing anyway within our peeps walks.
			rootMotionData.motionEndDistance = rootMotionData.endPoint.z - rootMotionData.startPoint.z;
			
			// And because Z can be a negative number we're good.
			rootMotionData.averageSpeed = rootMotionData.motionEndDistance / state.length;
			
			// Reset the animation to the state before
			state.weight = oldWeight;
			state.normalizedTime = oldNormalizedTime;
			state.enabled = oldEnabled;
			_animationComp.Sample();
			
			clipData[clip] = rootMotionData;
		}
		
		return clipData[clip];
	}
	
	// Does the animation controller contain a mapping with an animation in it
	public bool ContainsMapping(string mappingName)
	{
		AnimationMapping mapping = GetMapping(mappingName);
		if(mapping != null)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Plays the clip now, or after a positive delay through a coroutine that is skipped when the
	/// object is inactive. Either way it returns clip length plus delay, so a 2 second clip with
	/// delay 0.3 returns 2.3. A null clip adds no length.
	/// </summary>
	public float PlayAnimationClip(AnimationClip clip, float delay = -1)
	{
		float animationDuration = 0.0f;
		if (delay > 0)
		{
			float animationDelay = delay;
			if (this.gameObject.activeInHierarchy)
			{
				StartCoroutine(DelayedClipPlay(animationDelay, clip));
			}
		}
		else
		{
			PlayClip(clip);
		}
		
		if(clip != null)
		{
			animationDuration = clip.length;			
		}
		
		if (delay > 0)
		{
			animationDuration += delay;
		}
		
		return animationDuration;
	}

	IEnumerator DelayedClipPlay(float delay, AnimationClip clip)
	{
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}

		PlayClip(clip);
	}

	/// <summary>
	/// Prefers the OptimizedAnimator and logs its exceptions. Otherwise it plays through the
	/// Animation component only when the clip was added under its cached name, and stores the clip
	/// as that component's clip.
	/// </summary>
	void PlayClip(AnimationClip clip)
	{
		if(clip != null)
		{
			string clipName = GetClipNameFromCache(clip);
			
			if (_optAnimator != null)
			{
				try
				{
					_optAnimator.Play(clipName, 0.0f);
				}
				catch (System.Exception e)
				{
					Debug.LogError(e.ToString());
				}
			}
			else if (_animationComp.GetClip(clipName) != null) // Replace the clip if that particular clip is already assigned to the comp.
			{
				_animationComp.Play(clipName);
				_animationComp.clip = clip;
			}
			else
			{
				Debug.LogError("Animation controller does not contain clip");		
			}
		}
		else
		{
			Debug.LogError("No animationclip to play");
		}
	}

	/// <summary>
	/// Plays the clip at index after a random delay between minDelay and maxDelay, swaps props,
	/// clears VFX and stops this object's world sounds. Returns delay plus length, or 0 when the
	/// mapping is null or HasAnimAt fails.
	/// </summary>
	float PlayAnimationClipAtIndex(AnimationMapping mapping, int index)
	{
		float animationDuration = 0.0f;
		if(mapping != null)
		{
			if(mapping.HasAnimAt(index))
			{
				AnimationClip clip = mapping.animationClips[index];
				if(clip == null)
				{
					Debug.LogError("Failed to find anim clip in animation: " + _animationComp.name + " in mapping: " + mapping.mappingId + " at index: " + index);
				}
				
				float delay = UnityEngine.Random.Range(mapping.minDelay, mapping.maxDelay);
				animationDuration = PlayAnimationClip(clip, delay);
				
				mapping.lastPlayedClip = index;
				
				// Process animation props
				if(mapping.animationProps.Count > 0)
				{
					bool success = CreateAnimationMappingProps(mapping.animationProps);
					if(success == false)
					{
						Debug.LogError("Failed to create all props for mapping " + mapping.mappingId + " and index " + index + " on game object " + gameObject.name);
					}
				}
				else if(_currentMappingPropGameObjects.Count > 0)
				{
					DestroyAnimationMappingProps();
				}
				
				DestroyAnimationMappingVFX();
				SVSoundManager.Instance.StopAllSoundsFromWorldSource(this.gameObject);
				
				// Do the resuming thing.  
				if(mapping.resumePreviousOnComplete && _currentMapping != -1)
				{
					// The previous mapping replays once this clip's full duration, including its
					// delay, has passed. _currentMapping is updated only after this, so it still
					// points to the previous mapping here.
					AnimationMapping previousMapping = _animationMappings[_currentMapping];
					if (this.gameObject.activeInHierarchy)
					{
						StartCoroutine(RestartMappingAfterDelay(previousMapping, animationDuration));
					}
				}
				_currentMapping = _animationMappings.IndexOf(mapping);
			}
		}
		
		return animationDuration;
	}
	
	/// <summary>
	/// Plays a random clip of the named mapping and reports the duration and index, or logs and
	/// reports 0 and -1 when no mapping matches. With persistRandomSelection, the first pick is
	/// saved on the mapping and reused. Integer Random.Range excludes its upper bound, so the index
	/// runs from 0 to Count - 1.
	/// </summary>
	public float PlayAnimation(string mappingName, out int selectedIndex)
	{
		AnimationMapping mapping = GetMapping(mappingName);
		float animationDuration = 0.0f;
		selectedIndex = -1;
		
		if(mapping != null)
		{
			int index;
			if (mapping.persistRandomSelection)
			{
				if (mapping.savedAnimIndex > -1)
				{
					index = mapping.savedAnimIndex;
				}
				else
				{
					index = UnityEngine.Random.Range(0, mapping.animationClips.Count);
				}
				mapping.savedAnimIndex = index;
			}
			else
			{
				index = UnityEngine.Random.Range(0, mapping.animationClips.Count);
			}
			
			animationDuration = PlayAnimationClipAtIndex(mapping, index);
			selectedIndex = index;
		}
		else
		{
			Debug.LogError("No animation mapping found for: " + mappingName + ", on " + gameObject);
		}
		
		return animationDuration;
	}

	public float PlayAnimation(string mappingName)
	{
		int selectedIndex = -1;
		return PlayAnimation(mappingName, out selectedIndex);
	}

	/// <summary>
	/// Resuming goes through PlayAnimationClipAtIndex, so it rolls a new delay, swaps props and VFX
	/// again, and can schedule a further resume.
	/// </summary>
	IEnumerator RestartMappingAfterDelay(AnimationMapping mapping, float delay)
	{
		// Wait some time for the anim to finish
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}
		
		PlayAnimationClipAtIndex(mapping, mapping.lastPlayedClip);
	}

	AnimationMapping GetMapping(string searchMapping)
	{
		AnimationMapping mappingFound = null;
		mappingFound = _animationMappings.Find( animationMapping => animationMapping.mappingId == searchMapping);
		
		return mappingFound;
	}

	/// <summary>
	/// Destroys the current props, then instantiates each prefab at zero offset under the joint
	/// found by name. Returns false if any joint is missing or any prefab is null, while still
	/// creating the others.
	/// </summary>
	bool CreateAnimationMappingProps(List<AnimationMappingProp> props)
	{
		bool successfull = true;
		
		// First remove the irrelevant ones
		DestroyAnimationMappingProps();
		
		for(int i=0, count=props.Count; i<count; i++)
		{
			AnimationMappingProp prop = props[i];
			
			Transform targetJoint = UIHelper.FindInChildren(transform, prop.attachmentJointName);
			if(targetJoint != null)
			{
				if(prop.propPrefab != null)
				{
					GameObject newProp = GameObject.Instantiate(prop.propPrefab) as GameObject;
					_currentMappingPropGameObjects.Add(newProp);
					
					if(newProp != null)
					{
						Transform propTransform = newProp.transform;
						propTransform.parent = targetJoint;
						propTransform.localPosition = Vector3.zero;
						propTransform.localRotation = Quaternion.identity;
					}
				}
				else
				{
					Debug.LogError("Mapping " + i + " is referencing a prop that is null, please check the prefab for " + gameObject.name);
					successfull = false;
				}
			}
			else
			{
				Debug.LogError("Mapping " + i + " couldn't find joint named " + prop.attachmentJointName + " on " + gameObject.name);
				successfull = false;
			}
		}
		
		return successfull;
	}
	
	void DestroyAnimationMappingProps()
	{
		for(int i=0, count=_currentMappingPropGameObjects.Count; i<count; i++)
		{
			Destroy(_currentMappingPropGameObjects[i]);
		}
		
		_currentMappingPropGameObjects.Clear();
	}
	
	/// <summary>
	/// Passes every stored effect to DelayedDestroyVFX and empties the dictionary whenever a
	/// mapping clip plays.
	/// </summary>
	void DestroyAnimationMappingVFX()
	{
		foreach (string vfxKey in _currentMappingVFXGameObjects.Keys)
		{
			GameObject[] psgos = _currentMappingVFXGameObjects[vfxKey];
			foreach (GameObject psgo in psgos)
			{
				DelayedDestroyVFX(psgo);
			}
		}

		_currentMappingVFXGameObjects.Clear();
	}

	/// <summary>
	/// Destroys the effect at once unless a non-looping particle system under it is still alive. In
	/// that case a ParticleKiller destroys the object once the first such system dies, so the
	/// effect can finish.
	/// </summary>
	public void DelayedDestroyVFX(GameObject go)
	{
		bool shouldDoImmediateClear = true;
		ParticleSystem[] particleSystems = go.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem ps in particleSystems)
		{
			if(!ps.loop && ps.IsAlive(true))
			{
				var pk = go.AddComponent<ParticleKiller>();
				pk.target = go;
				pk.particleSystemToWatch = ps;
				shouldDoImmediateClear = false;
				break;
			}
		}
		
		if(shouldDoImmediateClear)
		{
			Destroy(go);
		}
	}
}
