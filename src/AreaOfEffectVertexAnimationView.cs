using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Plays vertex animations on all buildings affected by an active Area Of Effect in the City.
/// </summary>
public static class AreaOfEffectVertexAnimationView
{
	// based on vertex animation internal constants
	private const string MATERIAL_PROPERTY_FORCE = "_Force";
	private const string MATERIAL_PROPERTY_DIFF = "_Diff";
	private const string MATERIAL_PROPERTY_THETA_X = "_ThetaX";
	private const string MATERIAL_PROPERTY_THETA_Z = "_ThetaZ";
	private const string MATERIAL_PROPERTY_MAX_HEIGHT = "_MaxHeight";
	private const string MATERIAL_PROPERTY_AOE = "_aoeFactor";

	private const float TALL_BUILDING_HEIGHT = 100.0f;
	private const float PI_OVER_TWO = Mathf.PI / 2;

	// Obstructions currently owning their vertex animator from Area of Effects
	private static Dictionary<SVObstruction, VertexAnimator> activeObstructionOwnedVertexAnimators = new Dictionary<SVObstruction, VertexAnimator>();

	/// <summary>
	/// Clears the Area of Effect vertex animation cache,
	/// and immediately stops all Area of Effect related vertex animations.
	/// </summary>
	public static void ClearCache()
	{
		// Keys are copied because StopAreaOfEffectTargetAnims removes entries from the dictionary
		// inside this loop.
		var keys = activeObstructionOwnedVertexAnimators.Keys.ToList();
		foreach(var obstruction in keys)
		{
            if (obstruction == null)
            {
                continue;
            }

			StopAreaOfEffectTargetAnims(obstruction);
            var vertexAnimator = obstruction.GetComponent<VertexAnimator>();
			if (vertexAnimator != null)
            {
                if (vertexAnimator.coroutine != null)
                {
                    vertexAnimator.StopCoroutine(vertexAnimator.coroutine);
                }

                vertexAnimator.StopAnimation();
			}
		}
		activeObstructionOwnedVertexAnimators.Clear();
	}

	/// <summary>
	/// Starts an active Area Of Effect vertex animation, if the targeted building is not already playing an Area of Effect animation.
	/// </summary>
	/// <param name='obstruction'>The building obstruction to start the vertex animation on.</param>
	public static void StartVertexAnimation(SVObstruction obstruction)
	{
		if (obstruction == null)
		{
			return;
		}

		var vertexAnimator = obstruction.GetComponent<VertexAnimator>();

		// Building already has an active vertex animation playing or cannot be vertex animated
		if (vertexAnimator == null || activeObstructionOwnedVertexAnimators.ContainsKey(obstruction))
		{
			return;
		}

		// Disable mesh merging during vertex animation
		var meshMeregeableBuilding = vertexAnimator.GetComponent<MeshMergeableBuilding>();
		if (meshMeregeableBuilding != null)
		{ 
			meshMeregeableBuilding.DisableMeshMergeObjects();
		}

		// Play holding animation, to make the vertex animation more pronounced
		vertexAnimator.PlayAnimation(VertexAnimationConstants.Instance.VortexAnimationData,false);

		// Register animation finished to remove active animation record
		vertexAnimator.AnimationFinished += (animator, animationType) => {HandleAnimationFinished(obstruction, animator, animationType);};

		// While this record exists, a later call returns early, so the same building gets no
		// second bend and no second AnimationFinished handler.
		activeObstructionOwnedVertexAnimators[obstruction] = vertexAnimator;

		PlayVertexAnimation(obstruction, vertexAnimator, true);
	}

	private static void HandleAnimationFinished(SVObstruction obstruction, 
		VertexAnimator animator, 
		VertexAnimationName animationType)
	{
		// Dropping the record lets StartVertexAnimation bend this building again.
		if(activeObstructionOwnedVertexAnimators.ContainsKey(obstruction))
		{
			activeObstructionOwnedVertexAnimators.Remove(obstruction);
		}
	}

	/// <summary>
	/// Updates all active Area of Effect vertex animations.
	/// </summary>
	public static void UpdateVertexAnimation()
	{
		// Each call restarts every recorded animation aimed at the current obstruction; passing
		// false makes it resume from the values already in the materials.
		foreach(var kvp in activeObstructionOwnedVertexAnimators)
		{
			PlayVertexAnimation(kvp.Key, kvp.Value, false);
		}
	}

	/// <summary>
	/// Starts a Area Of Effect based vertex animation on an obstruction.
	/// </summary>
	/// <param name='activeObstruction'>The building targeted by the vertex animation.</param>
	/// <param name='vertexAnimator'>The VertexAnimator attached to the activeObstruction.</param>
	/// <param name='isNewlyAnimating'>Whether or not this vertex animation was just started.</param>
	private static void PlayVertexAnimation(SVObstruction activeObstruction, VertexAnimator vertexAnimator, bool isNewlyAnimating, bool cancelAnimation = false)
	{
		if (activeObstruction == null || activeObstruction.transform == null)
		{
			return;
		}

		var currentObstructionPosition = activeObstruction.SnappedPosition;
		// With no current obstruction the difference below is zero, and once y is set both angles
		// come out as 0.
		if (AreaOfEffectManager.Instance.currentObstruction == null || AreaOfEffectManager.Instance.currentObstruction.transform == null)
		{
			// No current obstruction, keep the animated building's own position
		}
		else
		{
			currentObstructionPosition = AreaOfEffectManager.Instance.currentObstruction.SnappedPosition;
		}

		// distance from bending building to the sphere of influence object
		var distanceToInfluence = currentObstructionPosition - activeObstruction.SnappedPosition;

		// Flat Y for wide tilts and not affecting thetaZ or thetaX bends
		distanceToInfluence.y = 40f;

		// When the building is rotated we will need to make sure the vortex rotation follows it
		var buildingRotation = activeObstruction.GetComponent<BuildingRotation>();
		if(buildingRotation != null)
		{
			distanceToInfluence = buildingRotation.TransformPoint(distanceToInfluence, false);
		}
		// Get angle between 2 vertices (just math)
		float shiftThetaZ = Mathf.Asin(distanceToInfluence.y / Mathf.Sqrt(distanceToInfluence.z * distanceToInfluence.z + distanceToInfluence.y * distanceToInfluence.y));
		// With y held at 40, the square root is never zero, even for the current obstruction
		// itself. If rotation leaves y at 40, z = 40 gives asin(40 / √3200) = π/4, so thetaZ = π/2
		// − π/4 = π/4; z = 0 gives thetaZ = 0.
		shiftThetaZ = PI_OVER_TWO - shiftThetaZ;
		float shiftThetaX = Mathf.Asin(distanceToInfluence.y / Mathf.Sqrt(distanceToInfluence.x * distanceToInfluence.x + distanceToInfluence.y * distanceToInfluence.y));
		shiftThetaX = PI_OVER_TWO - shiftThetaX;

		if(cancelAnimation)
		{
			shiftThetaZ = -shiftThetaZ;
			shiftThetaX = -shiftThetaX;
		}

		// Only one coroutine per animator writes the materials, so the previous one is stopped
		// before the next starts.
		if (vertexAnimator.coroutine != null)
		{
			vertexAnimator.StopCoroutine(vertexAnimator.coroutine);
		}

		vertexAnimator.coroutine = UpdateActiveVertexAnimator(
			vertexAnimator,
			distanceToInfluence, 
			shiftThetaZ, 
			shiftThetaX, 
			isNewlyAnimating,
			cancelAnimation);
		vertexAnimator.StartCoroutine(vertexAnimator.coroutine);
	}

	/// <summary>
	/// Updates the vertex animation applied to the active obstruction.
	/// </summary>
	/// <param name='vertexAnimator'>The VertexAnimator attached to the activeObstruction.</param>
	/// <param name='distanceToCurrentObstruction'>The vector from the center of the obstruction to the center of the current obstruction.</param>
	/// <param name='thetaZ'>The angle from the obstruction to the current obstruction on the z axis.</param>
	/// <param name='thetaX'>The angle from the obstruction to the current obstruction on the x axis.</param>
	/// <param name='isNewlyAnimating'>Whether or not this vertex animation was just started.</param>
	private static IEnumerator UpdateActiveVertexAnimator(VertexAnimator vertexAnimator, 
		Vector3 distanceToCurrentObstruction, 
		float thetaZ, 
		float thetaX, 
		bool isNewlyAnimating,
		bool cancelAnimation)
	{
		// key factors of the animation
		float rotateTimer = 0f;
		float forceTimer = 0f;
		float existingForce = 0f;
		Vector3 existingDiff = distanceToCurrentObstruction;
		float existingThetaZ = thetaZ;
		float existingThetaX = thetaX;
		float forceProgressMultiplier = 1f;
		bool pingPonging = false;

		float maxForce = VertexAnimationConstants.Instance.VortexAnimationData.GetForce();
		float bendSpeed = cancelAnimation ? VertexAnimationConstants.Instance.VortexAnimationData.GetUnbendSpeed() : VertexAnimationConstants.Instance.VortexAnimationData.GetBendSpeed();
		float rotateSpeed = VertexAnimationConstants.Instance.VortexAnimationData.GetRotateSpeed();

		// start current animation frame on a newly targetted building
		// because the vertex animations are shared c shared materials, we need to take the existing properties on the 
		// materials to determine where the animation is currently "at"
		if(!isNewlyAnimating)
		{
			// The materials are shared, so the current values are read back and the animation
			// continues from where it is. If renderers disagree, the last one read wins.
			vertexAnimator.RunMethodOnRenderers(delegate (Renderer renderer)
			{
				existingForce = renderer.sharedMaterial.GetFloat(MATERIAL_PROPERTY_FORCE);
				if(renderer.sharedMaterial.HasProperty(MATERIAL_PROPERTY_DIFF))
				{
					existingDiff = renderer.sharedMaterial.GetVector(MATERIAL_PROPERTY_DIFF);
				}
				if(renderer.sharedMaterial.HasProperty(MATERIAL_PROPERTY_THETA_X))
				{
					existingThetaX = renderer.sharedMaterial.GetFloat(MATERIAL_PROPERTY_THETA_X);
				}
				if(renderer.sharedMaterial.HasProperty(MATERIAL_PROPERTY_THETA_Z))
				{
					existingThetaZ = renderer.sharedMaterial.GetFloat(MATERIAL_PROPERTY_THETA_Z);
				}
				if(existingForce > 0.0f) 
				{
					// Resume the force timer at the current force, e.g. a force of 2 with a max of
					// 4 gives 0.5.
					forceTimer = existingForce / maxForce;
				}
			});
		}

		// Added a small wait time to have the bending waves start at different times
		yield return new WaitForSeconds(Random.Range(0.01f,0.1f));
			
		while (true)
		{
			// Increment numbers
			yield return null;
			// Lerp clamps t, so once rotateTimer passes 1 the direction and angles stay at their
			// targets.
			rotateTimer += Time.deltaTime * rotateSpeed;
			forceTimer += Time.deltaTime * bendSpeed * forceProgressMultiplier;
			float forceProgress = cancelAnimation ? VertexAnimationConstants.Instance.VortexAnimationData.GetUnbendCurveAtNormalizedTime(forceTimer) : VertexAnimationConstants.Instance.VortexAnimationData.GetBendCurveAtNormalizedTime(forceTimer);

			// Animate active obstruction
			vertexAnimator.RunMethodOnRenderers(delegate (Renderer renderer) 
			{
				// Tell our shader the max height of the building
				if(renderer.bounds.size.y > TALL_BUILDING_HEIGHT) {
					// Renderers taller than 100 report three times their height, e.g. 120 becomes
					// 360.
					renderer.sharedMaterial.SetFloat(MATERIAL_PROPERTY_MAX_HEIGHT, renderer.bounds.size.y * 3f);
				} else {
					renderer.sharedMaterial.SetFloat(MATERIAL_PROPERTY_MAX_HEIGHT, renderer.bounds.size.y);
				}

				renderer.sharedMaterial.SetVector(MATERIAL_PROPERTY_DIFF, Vector3.Lerp(existingDiff, distanceToCurrentObstruction, rotateTimer));
				renderer.sharedMaterial.SetFloat(MATERIAL_PROPERTY_THETA_X, Mathf.Lerp(existingThetaX, thetaX, rotateTimer));
				renderer.sharedMaterial.SetFloat(MATERIAL_PROPERTY_THETA_Z, Mathf.Lerp(existingThetaZ, thetaZ, rotateTimer));
				renderer.sharedMaterial.SetFloat(MATERIAL_PROPERTY_FORCE, Mathf.Lerp(0, maxForce, forceProgress));
				// _aoeFactor is 1 while bending and 0 while cancelling.
				renderer.sharedMaterial.SetFloat(MATERIAL_PROPERTY_AOE, cancelAnimation ? 0.0f : 1.0f);
			});

			// && binds before ||. The direction turns on reaching 1 while rising, or on falling to
			// the ping-pong key while falling. After the first turn the multiplier becomes the bob
			// speed, so the force bobs between the key and 1.
			if(forceTimer >= 1f && forceProgressMultiplier > 0f || forceTimer <= VertexAnimationConstants.Instance.VortexAnimationData.GetPingPongCurveKey() && forceProgressMultiplier < 0f)
			{
				// A cancel also turns at 1, but it is not turned back at the key. It runs down to
				// 0, where mesh merging is restored and the animation stops.
				if(pingPonging && cancelAnimation)
				{
					if(forceTimer <= 0f)
					{
	        			var meshMergeableBuilding = vertexAnimator.GetComponent<MeshMergeableBuilding>();
						if (meshMergeableBuilding != null)
						{
							meshMergeableBuilding.ReenableMeshMergeObjects();
						}
						vertexAnimator.StopAnimation();
						break;
					}
				}
				else
				{
					if(!pingPonging)
					{
						pingPonging = true;
						forceProgressMultiplier = VertexAnimationConstants.Instance.VortexAnimationData.GetBobSpeed();
					}
					forceProgressMultiplier = -forceProgressMultiplier;
				}
			}
		}
	}

	/// <summary>
	/// Internal coroutine for playing a funding vertex animation on an obstruction.
	/// </summary>
	/// <returns>The funding animation on the specified obstruction.</returns>
	/// <param name="obstruction">The obstruction to play the funding vertex animation on.</param>
	public static IEnumerator PlayFundAnimOnObstruction(SVObstruction obstruction)
    {
        // Added a small wait time to prevent "flickering" effect on mass funding
        yield return new WaitForSeconds(Random.Range(0.05f, 0.3f));

        var vertexAnimator = obstruction.GetComponent<VertexAnimator>();

        if (vertexAnimator != null)
        {
            var meshMeregeableBuilding = vertexAnimator.GetComponent<MeshMergeableBuilding>();
            if (meshMeregeableBuilding != null)
            {
                meshMeregeableBuilding.DisableMeshMergeObjects();
            }

            var animData = VertexAnimationConstants.Instance.SquishAnimationData;
            // success sets the delay before mesh merging returns: the squish length if the
            // animation played, otherwise 0.
            var success = vertexAnimator.PlayAnimation(animData, true);

            // prevent overbunching of meshesto increase performance when many buildings are bouncing
            // use duration of squish if it was bounced, 0.0 otherwise
            if (meshMeregeableBuilding != null)
            {
                meshMeregeableBuilding.ReenableMeshMergeObjectsDelayed(success ? animData.LengthSeconds : 0f);
            }
        }
    }

	/// <summary>
	/// Helper to stop the currently playing Area of Effect vertex animation on a specified target obstruction
	/// </summary>
	public static void StopAreaOfEffectTargetAnims(SVObstruction obstruction)
	{
		if (obstruction == null)
		{
			return;
		}

		var vertexAnimator = obstruction.GetComponent<VertexAnimator>();

		// Building already has an active vertex animation playing or cannot be vertex animated
		if (vertexAnimator == null || !vertexAnimator.IsPlaying(VertexAnimationConstants.Instance.VortexAnimationData))
		{
			return;
		}
		
		// This plays the unbend run. Removing the record keeps UpdateVertexAnimation from
		// restarting it as a bend.
		PlayVertexAnimation(obstruction, vertexAnimator, false, true);
		activeObstructionOwnedVertexAnimators.Remove(obstruction);
	}

}
