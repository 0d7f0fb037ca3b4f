/*
 * Animates a building icon bought in the market. One scene instance takes the icon as a child and
 * tweens itself in an arc toward a world point converted to screen space, with the end size set by
 * camera zoom. When the tween ends it destroys the icon and runs a callback, so
 * TransferOwnershipOfBuildingIcon must come before AnimateToPosition. Static helpers add flags and
 * an idle animation pose to UI building models.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MarketBoughtBuildingAnimation : MonoBehaviour
{
	#region Protected Fields
	[SerializeField] protected AnimationCurve _jumpAnimationCurve;
	[SerializeField] protected float _jumpAmplitude;
	[SerializeField] protected float _jumpDuration;
	
	[SerializeField] protected Vector3 _buildingEndScaleAtMinCameraZoom;
	[SerializeField] protected Vector3 _buildingEndScaleAtMaxCameraZoom;
	#endregion
	
	#region Private Fields
	private GameObject _buildingIcon;
	#endregion
	
	#region Public Properties
	/// <summary>
	/// Resolved through SVSingleton; Awake only logs a second copy and does not destroy it.
	/// </summary>
	public static MarketBoughtBuildingAnimation Instance { get { return (SVSingleton<MarketBoughtBuildingAnimation>.Get()); } }
	#endregion

	#region Private Methods
	private void Awake()
	{
		if (Instance != this)
		{
			Debug.LogError("Can't have more than 1 instance of MarketBoughtBuildingAnimation");
		}
	}
	
	private void OnDestroy()
	{
        StopAllCoroutines();
	}
	#endregion
	
	#region Public Methods
	public void TransferOwnershipOfBuildingIcon(GameObject buildingIcon)
	{
		if (buildingIcon == null)
		{
			return;
		}

		// Cancels any running tween, whose completion would otherwise destroy the icon about to be
		// stored.
		StopAllCoroutines();

		// Destroy any previous building icon if we are not done animating the previous one
        if (_buildingIcon != null)
        {
            Destroy(_buildingIcon);
            _buildingIcon = null;
        }

		// save reference to building icon
        _buildingIcon = buildingIcon;

		// Make this animator the parent of the _buildingIcon and match its position/rotation/scale
		gameObject.transform.position = _buildingIcon.gameObject.transform.position;
        gameObject.transform.rotation = _buildingIcon.gameObject.transform.rotation;
		gameObject.transform.localScale = _buildingIcon.gameObject.transform.localScale;
		// After parenting, moving and scaling this object carries the icon with it.
		_buildingIcon.gameObject.transform.parent = gameObject.transform;
	}

	public void AnimateToPosition(Vector3 positionIn3DSpace, Action callback = null)
    {
		// The tween starts from the current position, and its completion destroys the held icon
		// before invoking callback, so callback runs only if the tween finishes.
		StopAllCoroutines();

		// convert the target position to screen space
		Vector3 positionInScreenSpace = UIHelper.WorldToScreenPoint(positionIn3DSpace);

		// calculate the end scale
		Vector3 endScale = SVMathHelper.LerpVector3(_buildingEndScaleAtMinCameraZoom, _buildingEndScaleAtMaxCameraZoom, SVRTSCameraController.GetNormalizedDistance());
		// Multiplies the zoom-based end scale by this object's current scale, which was copied
		// from the icon.
		endScale.x *= gameObject.transform.localScale.x;
		endScale.y *= gameObject.transform.localScale.y;
		endScale.z *= gameObject.transform.localScale.x;

		// play the animation
		StartCoroutine(TweenPositionInArcOverTime(gameObject.transform, gameObject.transform.localPosition, positionInScreenSpace, gameObject.transform.localScale, endScale, _jumpDuration, () => { if (_buildingIcon != null) { Destroy(_buildingIcon); _buildingIcon = null; } if (callback != null) { callback(); } }));
    }

	/// <summary>
	/// Each frame, moves targetTransform's local position toward endPosition and lifts it by the
	/// curve value times _jumpAmplitude. It also blends the local scale, then calls callback once
	/// duration has elapsed.
	/// </summary>
	private IEnumerator TweenPositionInArcOverTime(Transform targetTransform, Vector3 startPosition, Vector3 endPosition, Vector3 startScale, Vector3 endScale, float duration, Action callback = null)
	{
		// verify inputs
		if (duration <= 0.0f)
		{
			// A zero or negative duration ends at once, without moving anything or invoking
			// callback.
			yield break;
		}

		// loop until the timer is done
		float endTime = Time.time + duration;
		// With duration 2 and 1.5 seconds left, normalizedTime is 1 - 0.75 = 0.25. The loop ends
		// on the first frame at or past endTime, so no step is applied at exactly 1.
		while (Time.time < endTime)
		{
			// get normalized time from current remaining time
			float normalizedTime = 1.0f - ((endTime - Time.time) / duration);

			// calculate current position's arc position
			Vector3 currentPosition = SVMathHelper.LerpVector3(startPosition, endPosition, normalizedTime);
			currentPosition.y += _jumpAnimationCurve.Evaluate(normalizedTime) * _jumpAmplitude;

			// calculate current scale
			Vector3 currentScale = SVMathHelper.LerpVector3(startScale, endScale, normalizedTime);

			// update object to current position and scale
			targetTransform.localPosition = currentPosition;
			targetTransform.localScale = currentScale;

			// yield until next frame
			yield return null;
		}

		// invoke call back if supplied
		if (callback != null)
		{
			callback();
		}
	}
	
	/// <summary>
	/// Sets the layer on obj, then recurses through each direct child, so every descendant gets it.
	/// </summary>
	private static void SetLayerRecursively(GameObject obj, int newLayer) 
    {
         obj.layer = newLayer;

         foreach (Transform child in obj.transform)
             SetLayerRecursively(child.gameObject,newLayer);
    }
	
	/// <summary>
	/// Spawns flags on uiModel at the prefab FlagController's nodes, rotates them and moves them
	/// onto uiModel's layer. Returns without change if the prefab or controller is missing.
	/// </summary>
	public static void StartFlagAnimation(string sourcePrefabPath, GameObject uiModel)
    {
		GameObject sourceModel = SVAssetManager.Load<GameObject>(sourcePrefabPath);
		if (sourceModel == null)
		{
			return;
		}

        FlagController flagController = sourceModel.GetComponent<FlagController>();
        if (flagController == null)
        {
            return;
        }

        List<GameObject> spawnedFlags = FlagManager.Instance.SpawnFlags(uiModel, flagController.flagNodes);
        FlagManager.Instance.RotateFlags(uiModel, spawnedFlags);

        foreach (GameObject flag in spawnedFlags)
        {
			SetLayerRecursively(flag, uiModel.layer);
        }
    }

	/// <summary>
	/// Leaves uiModel at the last frame of the attraction's idle clip. Does nothing for
	/// non-attraction data or when any lookup comes back empty.
	/// </summary>
	public static void StartIdleAnimation(string sourcePrefabPath, GameObject uiModel, ProtoData protoData)
    {
		string idleAnimationName = null;
		if (protoData is ProtoAttraction)
		{
	        ProtoAttraction protoAttraction = protoData as ProtoAttraction;
			if (protoAttraction != null && protoAttraction.setPieceAnimation != null)
			{
				idleAnimationName = protoAttraction.setPieceAnimation.idleAnimation;
			}
		}

		if (string.IsNullOrEmpty(idleAnimationName))
		{
			return;
		}

		// find the animation component
		Animation animationComponent = null;
		// Only direct children are searched, and the first with an Animation component is used.
		foreach (Transform child in uiModel.transform)
		{
			animationComponent = child.gameObject.GetComponent<Animation>();
			if (animationComponent != null)
			{
				break;
			}
		}

		// make sure we could get the animation component
		if (animationComponent == null)
		{
			return;
		}

		GameObject sourceModel = SVAssetManager.Load<GameObject>(sourcePrefabPath);
		if (sourceModel == null)
		{
			return;
		}

		ModelReference modelReference = sourceModel.GetComponent<ModelReference>();
		if (modelReference == null)
		{
			return;
		}

		foreach (AnimationClip clip in modelReference.Animations)
		{
			if (clip == null)
			{
				continue;
			}

			if (clip.name == idleAnimationName)
			{
				animationComponent.AddClip(clip, clip.name);
				animationComponent.Play(clip.name);

				// Sampling at normalizedTime 1 applies the clip's final pose, and disabling the
				// state afterward keeps it from advancing.
				animationComponent[clip.name].normalizedTime = 1.0f;
				animationComponent[clip.name].enabled = true;
				animationComponent.Sample();
				animationComponent[clip.name].enabled = false;
			}
		}
    }

	public static void CreateInstance(MarketBoughtBuildingAnimation prefab)
	{
		Instantiate(prefab);
	}
	#endregion
}
