using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the animation that goes with a building's current state. The state is gathered from the
/// building's IStateAnimated parts (their states combined); the first clip in AnimationStateClips
/// whose states include any of them is played on the animation target, with the building's mesh
/// merging off meanwhile. Which clip goes with which state combination is remembered per
/// GetAnimationStateMapCacheKey (per proto), as every building of a proto has the same clips.
/// UpdateAnimationState is called by the parts whenever their state changes.
/// </summary>
public abstract class AnimationStateControllerBase : MonoBehaviour
{
	private static readonly Dictionary<string, Dictionary<BuildingState, AnimationStateClip>> _animationStateMapCache = new Dictionary<string, Dictionary<BuildingState, AnimationStateClip>>();

	protected SVDataScript _svData;
	protected Animation _animTarget;
	protected bool _isPlaying;

	private AnimationStateClip _currentClip;
	private MeshMergeableBuilding _meshMergeableBuilding;

	protected abstract List<AnimationStateClip> AnimationStateClips { get; }

	protected virtual void Awake()
	{
		_svData = GetComponent<SVDataScript>();
	}

	protected virtual void Start()
	{
		SetupAnimationTarget();
		UpdateAnimationState();
	}

	protected virtual void OnDestroy()
	{
	}

	protected virtual string GetAnimationStateMapCacheKey()
	{
		return _svData != null ? _svData.ProtoInstanceName : null;
	}

	/// <summary>
	/// Finds the Animation the clips are played on: the first one in the building's model.
	/// </summary>
	protected virtual void SetupAnimationTarget()
	{
		_animTarget = GetComponentInChildren<Animation>();
	}

	/// <summary>
	/// Called before a clip starts.
	/// </summary>
	protected virtual void PrePlay(AnimationStateClip animationStateClip)
	{
	}

	protected virtual void DisableMeshMerge()
	{
		if (MeshMergeable != null)
		{
			MeshMergeable.DisableMeshMergeObjects();
		}
	}

	protected virtual void ReenableMeshMergeAfterDelay(float delay)
	{
		if (MeshMergeable != null)
		{
			MeshMergeable.ReenableMeshMergeObjectsDelayed(delay);
		}
	}

	/// <summary>
	/// Puts the merging of the building's meshes back in line with the animation: off while one
	/// plays, on otherwise.
	/// </summary>
	public virtual void RefreshMeshMergeObjects()
	{
		if (_isPlaying)
		{
			DisableMeshMerge();
		}
		else
		{
			ReenableMeshMergeAfterDelay(0f);
		}
	}

	private MeshMergeableBuilding MeshMergeable
	{
		get
		{
			if (_meshMergeableBuilding == null)
			{
				_meshMergeableBuilding = GetComponent<MeshMergeableBuilding>();
			}
			return _meshMergeableBuilding;
		}
	}

	/// <summary>
	/// Stops the playing animation; the next UpdateAnimationState starts it again.
	/// </summary>
	protected virtual void Abort()
	{
		if (_isPlaying && _animTarget != null)
		{
			_animTarget.Stop();
		}
		bool wasPlaying = _isPlaying;
		_isPlaying = false;
		_currentClip = null;
		if (wasPlaying)
		{
			ReenableMeshMergeAfterDelay(0f);
		}
	}

	/// <summary>
	/// Plays again what the current state calls for.
	/// </summary>
	protected virtual void Resume()
	{
		UpdateAnimationState();
	}

	/// <summary>
	/// Plays the clip for the building's current state, or stops when there is none.
	/// </summary>
	public void UpdateAnimationState()
	{
		BuildingState state = BuildingState.None;
		foreach (MonoBehaviour part in GetComponents<MonoBehaviour>())
		{
			IStateAnimated animated = part as IStateAnimated;
			if (animated != null && part.enabled)
			{
				state |= animated.GetCurrentAnimationState();
			}
		}

		AnimationStateClip clip = GetClipForState(state);
		if (clip == null)
		{
			Abort();
			return;
		}
		if (clip == _currentClip && _isPlaying)
		{
			return;
		}

		_currentClip = clip;
		PrePlay(clip);
		DisableMeshMerge();
		_isPlaying = true;
		if (_animTarget != null && clip.clip != null)
		{
			if (_animTarget.GetClip(clip.clip.name) == null)
			{
				_animTarget.AddClip(clip.clip, clip.clip.name);
			}
			_animTarget.Play(clip.clip.name);
		}
	}

	private AnimationStateClip GetClipForState(BuildingState state)
	{
		if (state == BuildingState.None)
		{
			return null;
		}
		string cacheKey = GetAnimationStateMapCacheKey();
		Dictionary<BuildingState, AnimationStateClip> map = null;
		AnimationStateClip clip;
		if (cacheKey != null)
		{
			if (!_animationStateMapCache.TryGetValue(cacheKey, out map))
			{
				map = new Dictionary<BuildingState, AnimationStateClip>();
				_animationStateMapCache.Add(cacheKey, map);
			}
			if (map.TryGetValue(state, out clip))
			{
				return clip;
			}
		}

		clip = null;
		List<AnimationStateClip> clips = AnimationStateClips;
		if (clips != null)
		{
			foreach (AnimationStateClip candidate in clips)
			{
				if (candidate != null && (candidate.state & state) != 0)
				{
					clip = candidate;
					break;
				}
			}
		}
		if (map != null)
		{
			map[state] = clip;
		}
		return clip;
	}
}
