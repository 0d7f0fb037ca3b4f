using System.Collections;
using UnityEngine;

/// <summary>
/// Switches the merging of a building's meshes (its MeshMergeObjects, found anew each time, as the
/// model may change) off while the building animates on its own, and on again afterwards.
/// </summary>
public class MeshMergeableBuilding : MonoBehaviour
{
	private Coroutine _delayedReenable;

	/// <summary>
	/// The building's meshes leave the merged meshes and are drawn on their own. A pending delayed
	/// re-enable is dropped.
	/// </summary>
	public void DisableMeshMergeObjects()
	{
		StopDelayedReenable();
		SetMeshMergeObjectsEnabled(false);
	}

	/// <summary>
	/// The building's meshes are merged again.
	/// </summary>
	public void ReenableMeshMergeObjects()
	{
		StopDelayedReenable();
		SetMeshMergeObjectsEnabled(true);
	}

	/// <summary>
	/// The building's meshes are merged again after the given number of seconds.
	/// </summary>
	public void ReenableMeshMergeObjectsDelayed(float delay)
	{
		StopDelayedReenable();
		if (delay <= 0f || !isActiveAndEnabled)
		{
			SetMeshMergeObjectsEnabled(true);
			return;
		}
		_delayedReenable = StartCoroutine(ReenableAfter(delay));
	}

	private IEnumerator ReenableAfter(float delay)
	{
		yield return new WaitForSeconds(delay);
		_delayedReenable = null;
		SetMeshMergeObjectsEnabled(true);
	}

	private void StopDelayedReenable()
	{
		if (_delayedReenable != null)
		{
			StopCoroutine(_delayedReenable);
			_delayedReenable = null;
		}
	}

	private void SetMeshMergeObjectsEnabled(bool enable)
	{
		MeshMergeObject[] meshMergeObjects = GetComponentsInChildren<MeshMergeObject>(true);
		SVComponentUtil.SetComponentsEnabled(meshMergeObjects, enable);
	}
}
