using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A mesh that MeshMergeManager may draw as part of a merged mesh, with the other meshes of the
/// same material. While enabled it is offered to the manager; once the manager reports the merged
/// mesh that holds it (OnMeshAdded), its own renderer is switched off, as the merged mesh draws it.
/// Disabling it takes it out of the merged mesh and draws it on its own again, so that it can move
/// or animate. TransformHash is its transform as recorded when merging started; a merged mesh is
/// only valid while the transform still matches.
/// </summary>
public class MeshMergeObject : MonoBehaviour
{
	private MeshRenderer _meshRenderer;
	private MeshFilter _meshFilter;

	private Mesh _mergedMesh;
	private Vector4 _mergedRange;
	private bool _vertColorDirty;

	public MeshRenderer meshRenderer
	{
		get
		{
			if (_meshRenderer == null)
			{
				_meshRenderer = GetComponent<MeshRenderer>();
			}
			return _meshRenderer;
		}
	}

	public MeshFilter meshFilter
	{
		get
		{
			if (_meshFilter == null)
			{
				_meshFilter = GetComponent<MeshFilter>();
			}
			return _meshFilter;
		}
	}

	/// <summary>
	/// The merge group: meshes are merged per material name.
	/// </summary>
	public string Key
	{
		get
		{
			Material material = meshRenderer != null ? meshRenderer.sharedMaterial : null;
			return material != null ? material.name : string.Empty;
		}
	}

	/// <summary>
	/// True from StartMerging until the merged mesh holding it is reported (or it leaves).
	/// </summary>
	public bool Merging { get; private set; }

	/// <summary>
	/// The merged mesh that draws this one, or null.
	/// </summary>
	public Mesh MergedMesh
	{
		get { return _mergedMesh; }
	}

	public int TransformHash { get; private set; }

	void Awake()
	{
		MeshMergeManager.OnMeshAdded += HandleMeshAdded;
	}

	void OnEnable()
	{
		if (CanMerge())
		{
			MeshMergeManager.Instance.AddMeshMergeObject(this);
		}
	}

	void OnDisable()
	{
		LeaveMergedMesh();
	}

	void OnDestroy()
	{
		MeshMergeManager.OnMeshAdded -= HandleMeshAdded;
	}

	private bool CanMerge()
	{
		return meshRenderer != null && meshFilter != null && meshFilter.sharedMesh != null
			&& MeshMergeManager.Instance != null && MeshMergeManager.Instance.enabled;
	}

	/// <summary>
	/// Records the transform the merge is made with.
	/// </summary>
	public void StartMerging()
	{
		Merging = true;
		TransformHash = GetTransformHash();
	}

	/// <summary>
	/// Accepts the current transform as the one the merge is made with.
	/// </summary>
	public void ResetHash()
	{
		TransformHash = GetTransformHash();
	}

	/// <summary>
	/// A hash of the world position, rotation and scale.
	/// </summary>
	public int GetTransformHash()
	{
		Transform t = transform;
		unchecked
		{
			int hash = 17;
			hash = hash * 31 + t.position.GetHashCode();
			hash = hash * 31 + t.rotation.GetHashCode();
			hash = hash * 31 + t.lossyScale.GetHashCode();
			return hash;
		}
	}

	/// <summary>
	/// The mesh's vertex colours changed: they are copied into the merged mesh that draws it.
	/// </summary>
	public void SetVertColorDirty()
	{
		_vertColorDirty = true;
		CopyVertColorsToMergedMesh();
	}

	/// <summary>
	/// The object is about to be destroyed: it leaves its merged mesh now.
	/// </summary>
	public void WillDestroy()
	{
		LeaveMergedMesh();
	}

	private void LeaveMergedMesh()
	{
		bool wasMerged = Merging || _mergedMesh != null;
		Merging = false;
		_mergedMesh = null;
		if (meshRenderer != null)
		{
			meshRenderer.enabled = true;
		}
		if (wasMerged && MeshMergeManager.Instance != null)
		{
			MeshMergeManager.Instance.RemoveMeshMergeObject(this);
		}
	}

	private void HandleMeshAdded(Mesh mergedMesh, Dictionary<MeshMergeObject, Vector4> mergedMeshMapping)
	{
		Vector4 range;
		if (mergedMeshMapping == null || !mergedMeshMapping.TryGetValue(this, out range))
		{
			return;
		}
		Merging = false;
		if (!isActiveAndEnabled)
		{
			return;
		}
		_mergedMesh = mergedMesh;
		_mergedRange = range;
		meshRenderer.enabled = false;
		if (_vertColorDirty)
		{
			CopyVertColorsToMergedMesh();
		}
	}

	private void CopyVertColorsToMergedMesh()
	{
		if (_mergedMesh == null || meshFilter == null || meshFilter.sharedMesh == null)
		{
			return;
		}
		Color32[] source = meshFilter.sharedMesh.colors32;
		Color32[] merged = _mergedMesh.colors32;
		int start = (int)_mergedRange.x;
		int end = (int)_mergedRange.y;
		if (source == null || source.Length == 0 || merged == null || merged.Length < end || end - start != source.Length)
		{
			return;
		}
		for (int i = 0; i < source.Length; i++)
		{
			merged[start + i] = source[i];
		}
		_mergedMesh.colors32 = merged;
		_vertColorDirty = false;
	}
}
