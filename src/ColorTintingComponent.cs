/*
 * Applies one palette to every ColorTintableMesh collected under this transform.
 * FetchTintableMeshes adds ColorTintableMesh to child skinned renderers and/or mesh filters as
 * configured, then collects the tintable meshes once. UpdateColor calls it, then uses the cached
 * zone path for the mesh named cachedMeshName when _useColorCache is set and the color-matching
 * path for every other mesh.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorTintingComponent : MonoBehaviour
{
	[SerializeField]
	protected bool _tintSkinnedMeshes = true;

	[SerializeField]
	protected bool _tintMeshFilters;

	private List<ColorTintableMesh> _tintMeshes;

	[SerializeField]
	protected bool _useColorCache;

	public ColorZone[] vertexIndicesByZone;

	public string cachedMeshName;

	[SerializeField]
	protected Material _material;

	/// <summary>
	/// Checking this can add components as a side effect of fetching.
	/// </summary>
	public bool IsTintable
	{
		get
		{
			FetchTintableMeshes();
			return _tintMeshes != null && _tintMeshes.Count > 0;
		}
	}

	private void Start()
	{
		FetchTintableMeshes();
	}

	private void FetchTintableMeshes()
	{
		if (_tintSkinnedMeshes)
		{
			List<SkinnedMeshRenderer> components = new List<SkinnedMeshRenderer>();
			SVGameObjectUtil.GetComponentsInChildren(base.transform, ref components);
			for (int i = 0; i < components.Count; i++)
			{
				ColorTintableMesh colorTintableMesh = components[i].GetComponent<ColorTintableMesh>();
				if (colorTintableMesh == null)
				{
					components[i].gameObject.AddComponent<ColorTintableMesh>();
				}
			}
		}
		if (_tintMeshFilters)
		{
			List<MeshFilter> components2 = new List<MeshFilter>();
			SVGameObjectUtil.GetComponentsInChildren(base.transform, ref components2);
			for (int j = 0; j < components2.Count; j++)
			{
				ColorTintableMesh colorTintableMesh2 = components2[j].GetComponent<ColorTintableMesh>();
				if (colorTintableMesh2 == null)
				{
					components2[j].gameObject.AddComponent<ColorTintableMesh>();
				}
			}
		}
		// The list is built only on the first call, so meshes added afterwards are never tinted,
		// although the add-component passes above still run on every call.
		if (_tintMeshes == null)
		{
			_tintMeshes = new List<ColorTintableMesh>();
			SVGameObjectUtil.GetComponentsInChildren(base.transform, ref _tintMeshes);
		}
	}

	public void UpdateColor(Color32[] newPalette)
	{
		if (newPalette == null)
		{
			return;
		}
		FetchTintableMeshes();
		if (_tintMeshes == null)
		{
			return;
		}
		foreach (ColorTintableMesh tintMesh in _tintMeshes)
		{
			if (_material != null)
			{
				tintMesh.material = _material;
			}
			if (_useColorCache && tintMesh.name == cachedMeshName)
			{
				// The shared zone array is handed to the matching mesh before the cached recolor,
				// so every mesh with that name uses the same indices.
				tintMesh.vertexIndicesByZone = vertexIndicesByZone;
				tintMesh.ChangeVertexColors(newPalette);
			}
			else
			{
				tintMesh.ChangeVertexColorsNoCache(newPalette);
			}
		}
	}
}
