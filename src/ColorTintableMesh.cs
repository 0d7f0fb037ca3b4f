/*
 * Recolors a mesh's vertex colors by zone, where each zone is one of the seven mask colors in
 * COLOR_MAP. SaveColorZones records which vertex indices carry each mask color. ChangeVertexColors
 * then writes newPalette[i] onto the indices of zone i, while ChangeVertexColorsNoCache instead
 * matches each vertex's current RGB against COLOR_MAP. Both paths mark an attached
 * MeshMergeObject's vertex colors dirty and switch the renderer to a vertex-color material. The
 * mesh is fetched lazily, and a skinned mesh is copied first when cloneMesh is set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

[Serializable]
[StructLayout(LayoutKind.Sequential)]
public class ColorZone
{
	/// <summary>
	/// Vertex indices that matched one mask color; the zone's position in the zone array is its
	/// palette slot.
	/// </summary>
	public List<int> zoneVertIndices = new List<int>();
}

public class ColorTintableMesh : MonoBehaviour
{
	/// <summary>
	/// Mask colors: index k is both zone k and palette slot k. ChangeVertexColorsNoCache compares
	/// only RGB, not alpha.
	/// </summary>
	private static readonly Color32[] COLOR_MAP = new Color32[7]
	{
		new Color32(byte.MaxValue, 0, 0, byte.MaxValue),
		new Color32(0, byte.MaxValue, 0, byte.MaxValue),
		new Color32(0, 0, byte.MaxValue, byte.MaxValue),
		new Color32(byte.MaxValue, byte.MaxValue, 0, byte.MaxValue),
		new Color32(byte.MaxValue, 0, byte.MaxValue, byte.MaxValue),
		new Color32(0, byte.MaxValue, byte.MaxValue, byte.MaxValue),
		new Color32(0, 0, 0, byte.MaxValue)
	};

	public ColorZone[] vertexIndicesByZone;

	public Material material;

	/// <summary>
	/// When true, a skinned mesh is instantiated and reassigned to its renderer before any colors
	/// are written.
	/// </summary>
	public bool cloneMesh = true;

	private MeshMergeObject _meshMergeObject;

	private Mesh _mesh;

	private MeshMergeObject GetMeshMergeObject()
	{
		if (_meshMergeObject == null)
		{
			_meshMergeObject = GetComponent<MeshMergeObject>();
		}
		return _meshMergeObject;
	}

	private Mesh GetMesh()
	{
		if (_mesh == null)
		{
			// The result is cached in _mesh, so the clone is made at most once per component.
			if (GetComponent<Renderer>() is SkinnedMeshRenderer)
			{
				if (cloneMesh)
				{
					Mesh sharedMesh = (GetComponent<Renderer>() as SkinnedMeshRenderer).sharedMesh;
					Mesh mesh = (Mesh)UnityEngine.Object.Instantiate(sharedMesh);
					(GetComponent<Renderer>() as SkinnedMeshRenderer).sharedMesh = mesh;
					_mesh = mesh;
				}
				else
				{
					_mesh = (GetComponent<Renderer>() as SkinnedMeshRenderer).sharedMesh;
				}
			}
			else
			{
				MeshFilter meshFilter = GetComponent<MeshFilter>();
				// Non-skinned renderers use the MeshFilter's shared mesh as it is, and cloneMesh
				// is not consulted.
				_mesh = meshFilter.sharedMesh;
			}
		}
		return _mesh;
	}

	private void UpdateVertexColorMaterial()
	{
		// An explicit material takes priority. Otherwise the current shared material is replaced
		// by its COLOR_VERT variant from RuntimeMaterialLibrary, and with neither nothing changes.
		if (GetComponent<Renderer>() != null)
		{
			if (material != null)
			{
				GetComponent<Renderer>().sharedMaterial = material;
				return;
			}
			Material effectMaterialFromPool;
			if (GetComponent<Renderer>().sharedMaterial != null)
			{
				Material sharedMaterial = GetComponent<Renderer>().sharedMaterial;
				effectMaterialFromPool = RuntimeMaterialLibrary.GetEffectMaterialFromPool(sharedMaterial, RuntimeMaterialLibrary.MaterialEffect.COLOR_VERT, null);
				GetComponent<Renderer>().sharedMaterial = effectMaterialFromPool;
			}
		}
	}

	public void ChangeVertexColors(Color32[] newPalette)
	{
		MeshMergeObject meshMergeObject = GetMeshMergeObject();
		Mesh mesh = GetMesh();
		// colors32 returns an array that is edited here and then assigned back; the edits take
		// effect only on that assignment.
		Color32[] colors = mesh.colors32;
		for (int i = 0; i < vertexIndicesByZone.Length; i++)
		{
			List<int> zoneVertIndices = vertexIndicesByZone[i].zoneVertIndices;
			for (int j = 0; j < zoneVertIndices.Count; j++)
			{
				// The palette is indexed by zone, so it needs an entry for every non-empty zone.
				// Out-of-range vertex indices are skipped, for example a stale index 500 on a
				// 400-vertex mesh.
				Color32 zoneColor = newPalette[i];
				int vertexIndex = zoneVertIndices[j];
				if (vertexIndex >= 0 && vertexIndex < colors.Length)
				{
					colors[vertexIndex] = zoneColor;
				}
			}
		}
		mesh.colors32 = colors;
		if (meshMergeObject != null)
		{
			meshMergeObject.SetVertColorDirty();
		}
		UpdateVertexColorMaterial();
	}

	public void ChangeVertexColorsNoCache(Color32[] newPalette)
	{
		Mesh mesh = GetMesh();
		Color32[] colors = mesh.colors32;
		for (int i = 0; i < colors.Length; i++)
		{
			// The first matching mask wins, and only the first min(7, palette length) masks are
			// tried. A 3-color palette therefore recolors only the red, green and blue vertices.
			// Recolored vertices lose their mask color, so a later call only affects vertices that
			// still carry one.
			for (int j = 0; j < COLOR_MAP.Length && j < newPalette.Length; j++)
			{
				Color32 val = COLOR_MAP[j];
				if (colors[i].r == val.r && colors[i].g == val.g && colors[i].b == val.b)
				{
					colors[i] = newPalette[j];
					break;
				}
			}
		}
		mesh.colors32 = colors;
		MeshMergeObject meshMergeObject = GetMeshMergeObject();
		if (meshMergeObject != null)
		{
			meshMergeObject.SetVertColorDirty();
		}
		UpdateVertexColorMaterial();
	}

	public static void SaveColorZones(Mesh mesh, out ColorZone[] vertexIndicesByZone)
	{
		// Always creates seven zones, one per mask, even if some stay empty. Vertices matching no
		// mask are left out.
		vertexIndicesByZone = new ColorZone[COLOR_MAP.Length];
		for (int i = 0; i < vertexIndicesByZone.Length; i++)
		{
			vertexIndicesByZone[i] = new ColorZone();
		}
		Color32[] colors32 = mesh.colors32;
		for (int j = 0; j < colors32.Length; j++)
		{
			for (int k = 0; k < COLOR_MAP.Length; k++)
			{
				if (ColorPalette.Color32AreEqual(colors32[j], COLOR_MAP[k]))
				{
					vertexIndicesByZone[k].zoneVertIndices.Add(j);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Logs the index count of each zone through LogError.
	/// </summary>
	public void PrintVerts()
	{
		if (vertexIndicesByZone == null)
		{
			UnityEngine.Debug.LogError("vertexIndicesByZone null!");
			return;
		}
		for (int i = 0; i < vertexIndicesByZone.Length; i++)
		{
			UnityEngine.Debug.LogError(i + ":  " + vertexIndicesByZone[i].zoneVertIndices.Count);
		}
	}

	private void DebugPrintVertexColors(MeshFilter meshFilter)
	{
		// Counts only pure red, green and blue vertices, ignoring alpha and the other four masks.
		int redCount = 0;
		int greenCount = 0;
		int blueCount = 0;
		Mesh sharedMesh = meshFilter.sharedMesh;
		Color32[] colors32 = sharedMesh.colors32;
		for (int i = 0; i < colors32.Length; i++)
		{
			if (colors32[i].r == byte.MaxValue && colors32[i].g == 0 && colors32[i].b == 0)
			{
				redCount++;
			}
			else if (colors32[i].r == 0 && colors32[i].g == byte.MaxValue && colors32[i].b == 0)
			{
				greenCount++;
			}
			else if (colors32[i].r == 0 && colors32[i].g == 0 && colors32[i].b == byte.MaxValue)
			{
				blueCount++;
			}
		}
		UnityEngine.Debug.LogError("Finished search --- Red verts: " + redCount + "    Green verts: " + greenCount + "    Blue verts: " + blueCount);
	}

	/// <summary>
	/// Same tallies, summed over all the given filters.
	/// </summary>
	private void DebugPrintVertexColors(List<MeshFilter> meshFilters)
	{
		int redCount = 0;
		int greenCount = 0;
		int blueCount = 0;
		foreach (MeshFilter meshFilter in meshFilters)
		{
			Mesh sharedMesh = meshFilter.sharedMesh;
			Color32[] colors32 = sharedMesh.colors32;
			for (int i = 0; i < colors32.Length; i++)
			{
				if (colors32[i].r == byte.MaxValue && colors32[i].g == 0 && colors32[i].b == 0)
				{
					redCount++;
				}
				else if (colors32[i].r == 0 && colors32[i].g == byte.MaxValue && colors32[i].b == 0)
				{
					greenCount++;
				}
				else if (colors32[i].r == 0 && colors32[i].g == 0 && colors32[i].b == byte.MaxValue)
				{
					blueCount++;
				}
			}
		}
		UnityEngine.Debug.LogError("Finished search --- Red verts: " + redCount + "    Green verts: " + greenCount + "    Blue verts: " + blueCount);
	}
}
