using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



public class MeshMergeManager : MonoBehaviour {

	/// <summary>
	/// This settings key holds either "max", a number up to 65535, or nothing, which selects the
	/// default.
	/// </summary>
	private const string MAX_VERT_KEY = "MeshMergeManager_MaxVertCount";
	// Current maximum is 65535
	private static ushort MAX_VERT_COUNT;

	/// <summary>
	/// When the mesh generation is complete, this has the following parameters:
	/// 	Vector4:	Vertex Start	Vertex End		Triangle Start		Triangle End
	/// </summary>
	/// <param name="mergedMesh"></param>
	/// <param name="mergedMeshMapping"></param>
	public delegate void MeshAddedHandler(Mesh mergedMesh, Dictionary<MeshMergeObject, Vector4> mergedMeshMapping);
	public static event MeshAddedHandler OnMeshAdded;

	public static event Action OnMeshGenerated;


	/// <summary>
	/// There is no Equals override, so dictionary and list lookups compare the fields. The arrays
	/// and the filter are compared by reference. Each constructor call therefore makes a distinct
	/// key, and copies of one instance still match each other. Setting combinedMeshFilter on a copy
	/// makes it a different key.
	/// </summary>
	public struct MergedMeshData
	{
		public MeshFilter combinedMeshFilter;
		public MeshMergeObject[] meshMergeObjects;
		/// <summary>
		/// Per object, x and y are the start and end (exclusive) of its vertex range, and z and w
		/// are the start and end of its range in the triangle index array. Example: meshes with 24
		/// and 36 vertices and 36 and 60 indices give (0,24,0,36) and (24,60,36,96).
		/// </summary>
		public Vector4[] meshMergeRanges;
		public int meshCount;

		public MergedMeshData(int numMeshes)
		{
			meshCount = numMeshes;
			meshMergeObjects = new MeshMergeObject[numMeshes];
			meshMergeRanges = new Vector4[numMeshes];
			combinedMeshFilter = null;
		}

		public Mesh combinedMesh
		{
			get { return combinedMeshFilter != null ? combinedMeshFilter.sharedMesh : null; }
		}
	}

	/// <summary>
	/// Used with the _meshGenerationQueue to do quick sorts of how many vertices there are in 
	/// a prospective list to combine.
	/// </summary>
	private class MeshCombineList
	{
		public int vertexCount;
		public List<MeshMergeObject> meshesToCombine;

		public MeshCombineList()
		{
			vertexCount = 0;
			meshesToCombine = new List<MeshMergeObject>();
		}

		public MeshCombineList(IEnumerable<MeshMergeObject> initialMeshes)
			: this()
		{
			if (initialMeshes != null)
			{
				AddRange(initialMeshes);
			}
		}

		public MeshCombineList(MeshCombineList combineList)
		{
			vertexCount = combineList.vertexCount;
			meshesToCombine = new List<MeshMergeObject>(combineList.meshesToCombine);
		}

		public int Count
		{
			get { return meshesToCombine.Count; }
		}

		public bool Add(MeshMergeObject toAdd)
		{
			if (toAdd != null)
			{
				meshesToCombine.Add(toAdd);
				vertexCount += toAdd.meshFilter.sharedMesh.vertexCount;
			}
			else
			{
				Debug.LogError("Failed to add MeshMergeObject to list, it is null");
			}

			return toAdd != null;
		}

		public void AddRange(IEnumerable<MeshMergeObject> collection)
		{
			foreach (MeshMergeObject m in collection)
			{
				Add(m);
			}
		}

		public void Remove(MeshMergeObject toRemove)
		{
			meshesToCombine.Remove(toRemove);
			vertexCount -= toRemove.meshFilter.sharedMesh.vertexCount;
		}

		public MeshMergeObject this[int index]
		{
			get {return meshesToCombine[index]; }
		}
	}

	private struct MeshUpdateData
	{
		public Vector3[] verts;
		public Color32[] colors;
		public Vector2[] uv2s;
		public Vector3[] normals;
		public Vector4[] tangents;

		public MeshUpdateData(Vector3[] newVerts, Color32[] newColors, Vector2[] newUV2s, Vector3[] newNormals, Vector4[] newTangents)
		{
			verts = newVerts;
			colors = newColors;
			uv2s = newUV2s;
			normals = newNormals;
			tangents = newTangents;
		}
	}


	[SerializeField] protected float _generationDelay = 2.5f;
	[SerializeField] protected bool _showDebugLogs = false;


	private List<MeshMergeObject> _needRecombine;




	/// <summary>
	/// The combinedMeshMap contains filterd mesh data per material
	/// The material name is the key in the dictionary, and the valued keyed from the
	/// dictionary is a List of the combined mesh data. For a given material (key),
	/// there could be multiple combined meshes generated.
	/// </summary>
	private Dictionary<string, List<MergedMeshData>> combinedMeshMap;
	




	/// <summary>
	/// The MeshMergeObject array has the Mesh(es) asscociated with the key in the dictionary,
	/// the vector4 stores the range of the mesh in the combined mesh.
	/// </summary>
	private Dictionary<MergedMeshData, MeshCombineList> _meshGenerationQueue;

	/// <summary>
	/// Mesh updates are applied to the combined meshes in LateUpdate
	/// </summary>
	private Dictionary<Mesh, MeshUpdateData> meshUpdates;


	private bool _delayingGeneration = false;
	private float _delayCounter = 0.0f;



	public static MeshMergeManager Instance
	{
		get { return SVSingleton<MeshMergeManager>.Get(); }
	}


	///////////////////////////////////
	//	SYSTEM
	///////////////////////////////////

	private void Awake()
	{
		Initialize();
		SetMaxVertCount();
		SVVisitModeManager.VisitModeChanging += HandleVisitModeChanging;
	}

	// Use this for initialization
	private void Start () {
		CityDefconManager.Instance.RegisterDefconChangedHandler(OnDefconChanged);
	}
	
	public void OnDefconChanged(int level) {
		ProtoDefconValues cityDataCurLevel = CityDefconManager.Instance.GetCityDefconValues();
		// This can only turn the component off. A later defcon change never re-enables it here.
		enabled = enabled && cityDataCurLevel.meshMergeEnabled && SVZRuntime.GetOrDefault("MeshMergeEnabled", true);
	}

	private void OnDestroy()
	{
		if (CityDefconManager.Instance != null)
		{
			CityDefconManager.Instance.UnregisterDefconChangedHandler(OnDefconChanged);
		}
		SVVisitModeManager.VisitModeChanging -= HandleVisitModeChanging;
	}

	private void HandleVisitModeChanging(bool visitMode)
	{
		Initialize();
	}

	public void DebugEnableMergedMeshes(bool enable)
	{
		MeshMergeableBuilding[] mmbs = FindObjectsOfType<MeshMergeableBuilding>();

		foreach (MeshMergeableBuilding mmb in mmbs)
		{
			if (enable)
				mmb.ReenableMeshMergeObjects();
			else
				mmb.DisableMeshMergeObjects();
		}
	}

	private void Initialize()
	{
		combinedMeshMap = new Dictionary<string, List<MergedMeshData>>();
		meshUpdates = new Dictionary<Mesh, MeshUpdateData>();
		_meshGenerationQueue = new Dictionary<MergedMeshData, MeshCombineList>();
		_needRecombine = new List<MeshMergeObject>();
	}

	private void SetMaxVertCount()
	{
		string setting = SVProtoDatabase.GetSetting(MAX_VERT_KEY).stringValue;

		if (setting == "max")
		{
			MAX_VERT_COUNT = 65535;
		}
		else if (!string.IsNullOrEmpty(setting))
		{
			// ushort.Parse throws for text that is not a number or is above 65535. "max" selects
			// 65535, which is the 16-bit index limit.
			MAX_VERT_COUNT = ushort.Parse(setting);
		}
		else
		{
			// Default to 40k instead of 65k
			MAX_VERT_COUNT = 40000;
		}
	}

	private void LateUpdate()
	{
		foreach (var item in meshUpdates)
		{
			Vector3[] verts = item.Value.verts;
			Color32[] colors = item.Value.colors;
			Vector2[] uv2s = item.Value.uv2s;
			// Triangles and uv are read before Clear because Clear drops them and they are not
			// buffered.
			int[] tris = item.Key.triangles;
			Vector3[] normals = item.Value.normals;
			Vector2[] uv = item.Key.uv;	// Reuse
			Vector4[] tangents = item.Value.tangents;

			item.Key.Clear();
			// Vertices must be assigned before triangles, because Unity checks triangle indices
			// against the current vertex count.
			item.Key.vertices = verts;
			item.Key.triangles = tris;
			item.Key.colors32 = colors;
			item.Key.uv = uv;
			item.Key.normals = normals;
			item.Key.uv2 = uv2s;
			item.Key.tangents = tangents;
			item.Key.MarkDynamic();
		}

		meshUpdates.Clear();
	}




	///////////////////////////////////
	//	MESH MERGE MANAGEMENT
	///////////////////////////////////

	#region Mesh Merge Management

	public void ModifyVerts(Transform transform, Mesh modifiedMesh, Vector2 range, Vector3[] newVerts, Color32[] newColors = null, Vector2[] newUV2s = null, Vector3[] newNormals = null, Vector4[] newTangents = null)
	{
		try
		{
			Vector3[] verts;
			Color32[] colors;
			Vector2[] uv2s;
			Vector3[] normals;
			Vector4[] tangents;

			// The first edit in a frame copies the mesh arrays into the buffer. Later edits to the
			// same mesh reuse the buffered arrays, so earlier writes in that frame are kept until
			// LateUpdate applies them all at once.
			if (meshUpdates.ContainsKey(modifiedMesh))
			{
				verts = meshUpdates[modifiedMesh].verts;
				colors = meshUpdates[modifiedMesh].colors;
				uv2s = meshUpdates[modifiedMesh].uv2s;
				normals = meshUpdates[modifiedMesh].normals;
				tangents = meshUpdates[modifiedMesh].tangents;
			}
			else
			{
				verts = modifiedMesh.vertices;
				colors = modifiedMesh.colors32;
				uv2s = modifiedMesh.uv2;
				normals = modifiedMesh.normals;
				tangents = modifiedMesh.tangents;

				meshUpdates.Add(modifiedMesh, new MeshUpdateData(verts, colors, uv2s, normals, tangents));
			}

			// range.x is the object's first vertex in the merged mesh. Each new array is written
			// starting there, and its length sets how many entries are replaced. An index out of
			// range throws and is logged by the catch below.
			int offset = (int)range.x;

			for (int i = 0; i < newVerts.Length; i++)
			{
				verts[i + offset] = newVerts[i];
			}

			if (colors != null && newColors != null)
			{
				for (int i = 0; i < newColors.Length; i++)
				{
					colors[i + offset] = newColors[i];
				}
			}

			if (uv2s != null && newUV2s != null)
			{
				for (int i = 0; i < newUV2s.Length; i++)
				{
					uv2s[i + offset] = newUV2s[i];
				}
			}

			Vector3 transformPosition = transform.position;
			if (normals != null && newNormals != null)
			{
				for (int i = 0; i < newNormals.Length; i++)
				{
					// This applies rotation and scale but not translation, turning the local
					// normal into a world direction. The result is not renormalized.
					normals[i + offset] = transform.TransformPoint(newNormals[i]) - transformPosition;
				}
			}

			if (tangents != null && newTangents != null)
			{
				for (int i = 0; i < newTangents.Length; i++)
				{
					tangents[i + offset] = newTangents[i];
				}
			}

			// Copy the data back to the meshData
			MeshUpdateData data = meshUpdates[modifiedMesh];
			data.verts = verts;
			data.colors = colors;
			data.uv2s = uv2s;
			data.normals = normals;
			data.tangents = tangents;
		}
		catch (Exception e)
		{
			Debug.LogError("MeshMerge ModifyVerts Exception: " + e.Message + " " + e.StackTrace);
		}
	}

	public void ModifyTris(Transform transform, Mesh modifiedMesh, Vector2 triRange, int[] newTris)
	{
		int[] tris = modifiedMesh.triangles;

		int offset = (int)triRange.x;
		int length = newTris.Length;

		// Offsets and lengths count indices, not triangles. Writing at the very end of the array
		// is rejected even when length is zero.
		if (offset >= tris.Length || offset + length > tris.Length)
		{
			UnityEngine.Debug.LogError("ModifyTri out of range: offset " + offset + " length " + length +
				" triangles " + tris.Length);
			return;
		}

		bool mirrored = IsMirrored(transform);
		if (mirrored)
		{
			// Reversing the whole index slice also reverses each triangle's vertex order. For
			// example, (a,b,c,d,e,f) becomes (f,e,d),(c,b,a), which flips the winding to match a
			// mirrored transform.
			int reverse = length - 1;
			for (int i = 0; i < length; i++)
			{
				tris[i + offset] = newTris[reverse - i];
			}
		}
		else
		{
			for (int i = 0; i < length; i++)
			{
				tris[i + offset] = newTris[i];
			}
		}

		modifiedMesh.triangles = tris;
	}

	#endregion  

	///////////////////////////////////
	//	COLLISION OPERATIONS
	///////////////////////////////////

	#region Collision Operations

	public void AddMeshMergeObject(MeshMergeObject obj)
	{
		UpdateMeshMergeObject(obj, true);
	}

	public void RemoveMeshMergeObject(MeshMergeObject obj)
	{
		UpdateMeshMergeObject(obj, false);
	}

	private void UpdateMeshMergeObject(MeshMergeObject obj, bool addMesh)
	{
		if (this !=null && enabled)
		{
			MergedMeshData key = GetMergedMeshDataForObject(obj);

			// Find new lists based on key
			MeshCombineList modifiedList;

			if (_meshGenerationQueue.ContainsKey(key))
			{
				// The queued list is copied, so the queued entry only changes when it is
				// reassigned below.
				modifiedList = new MeshCombineList(_meshGenerationQueue[key]);
			}
			else if (key.meshCount != 0)
			{
				modifiedList = new MeshCombineList(key.meshMergeObjects);
			}
			else
			{
				modifiedList = new MeshCombineList();
			}

			if (addMesh)
			{
				// The Merging flag keeps an object from being added twice while it is waiting.
				if (!obj.Merging)
				{
					modifiedList.Add(obj);
					obj.StartMerging();
				}
			}
			else
			{
				modifiedList.Remove(obj);
			}

			// A list that becomes empty drops its queued entry and schedules its combined mesh for
			// destruction.
			if (modifiedList.Count == 0)
			{
				// If our mesh is about to be deleted, remove it
				_meshGenerationQueue.Remove(key);
				DeleteMeshData(key, obj.meshRenderer.sharedMaterial, true);
			}	// Mesh is not going to be empty, start merge process
			else
			{
				AddMeshToGenerationQueue(obj, ref key, modifiedList);
			}

			modifiedList = null;
		}
		else if (this == null)
		{
			Debug.LogError("MeshMergeManager this is NULL");
		}
	}

	private void AddMeshToGenerationQueue(MeshMergeObject obj, ref MergedMeshData workingMesh, MeshCombineList meshesToCombine)
	{
		if (_showDebugLogs)
		{
		}

		// Find the material list of merged meshes
		List<MergedMeshData> combinedMeshList;
		if (obj.meshRenderer.sharedMaterial == null)
		{
			// With no material, the list is not stored in combinedMeshMap, so the registration
			// below has no effect on the map.
			combinedMeshList = new List<MergedMeshData>();
		}
		else if (!combinedMeshMap.ContainsKey(obj.meshRenderer.sharedMaterial.name))
		{	// We don't have a list stored in the combinedMeshMap to hold the data
			// Make a list and store it in the dictionary
			if (_showDebugLogs)
			{
			}

			combinedMeshList = new List<MergedMeshData>();
			combinedMeshMap[obj.meshRenderer.sharedMaterial.name] = combinedMeshList;
		}
		else
		{
			combinedMeshList = combinedMeshMap[obj.meshRenderer.sharedMaterial.name];
		}

		// Only one object is moved per call, into a new key of its own. That key starts with a
		// null filter, so generation builds a fresh mesh for it. The rest of the list stays on the
		// working key.
		if (meshesToCombine.vertexCount > MAX_VERT_COUNT)
		{
			// New mesh, pull off first object
			MeshCombineList tempList = new MeshCombineList();
			tempList.Add(meshesToCombine[0]);
			meshesToCombine.Remove(meshesToCombine[0]);

			MergedMeshData tempKey = new MergedMeshData(tempList.Count);

			_meshGenerationQueue[tempKey] = tempList;

			// Add key to the list of mesh data
			combinedMeshList.Add(tempKey);

			tempList = null;

			if (combinedMeshList.Contains(workingMesh))
			{
				combinedMeshList.Remove(workingMesh);
			}
		}

		// Add/Update mesh data
		_meshGenerationQueue[workingMesh] = meshesToCombine;

		if (!combinedMeshList.Contains(workingMesh))
		{
			// Register the combined mesh data out in the material name lookup
			combinedMeshList.Add(workingMesh);
		}

		// Reset any timers
		_delayCounter = 0.0f;

		// Start generation if not already started
		if (!_delayingGeneration)
		{
			_delayingGeneration = true;
			StartCoroutine(DelayedGeneration());
		}
	}

	private void DeleteMeshData(MergedMeshData workingMesh, Material keyMaterial, bool destroyMesh)
	{
		if (workingMesh.combinedMesh != null)
		{
			if (meshUpdates.ContainsKey(workingMesh.combinedMesh))
			{
				meshUpdates.Remove(workingMesh.combinedMesh);
			}

			if (destroyMesh)
			{
				StartCoroutine(DelayedDestroy(workingMesh.combinedMeshFilter));
			}
		}

		if (keyMaterial != null && combinedMeshMap.ContainsKey(keyMaterial.name))
		{
			combinedMeshMap[keyMaterial.name].Remove(workingMesh);
		}
	}

	/// <summary>
	/// Waits until the generation delay is done before regeneration meshes
	/// </summary>
	/// <returns></returns>
	private IEnumerator DelayedGeneration()
	{
		// Nothing is merged until chunk loading has finished, so partly loaded areas are not
		// combined.
		while (!SVEntityChunkManager.AllEntitiesLoaded)
		{
			yield return new WaitForEndOfFrame();
		}

		while (_delayCounter < _generationDelay)
		{
			_delayCounter += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		// First wait for all other update code to process
		// This makes sure any toggling is finished first
		yield return new WaitForEndOfFrame();

		if (_showDebugLogs)
		{
		}

		// The queue can gain entries while generating, for example from split keys, so it is
		// drained again until it is empty. One entry is processed per frame.
		while (_meshGenerationQueue.Count > 0)
		{
			foreach (string generateStep in GenerateMeshesFromQueue())
			{
				if (_showDebugLogs && generateStep != null)
				{
				}
				yield return new WaitForEndOfFrame();
			}
		}

		_delayingGeneration = false;

		// Fire any completion handlers
		if (OnMeshGenerated != null)
		{
			OnMeshGenerated();
		}

		// These objects failed validation during this pass. Resetting the hash accepts their
		// current transform, and they are queued again for a new pass.
		if (_needRecombine.Count > 0)
		{
			// Requeue the objects marked for recombination
			for (int i = 0; i < _needRecombine.Count; i++)
			{
				MeshMergeObject mmo = _needRecombine[i];
				if (mmo != null)
				{
					if (_showDebugLogs)
					{
					}

					mmo.ResetHash();
					mmo.StartMerging();
					UpdateMeshMergeObject(mmo, true);
				}
			}

			_needRecombine.Clear();
		}
	}

	private IEnumerator DelayedDestroy(MeshFilter combineMeshFilter)
	{
		// Clearing first stops the mesh from drawing at once. The GameObject is destroyed at the
		// end of the frame.
		combineMeshFilter.sharedMesh.Clear();

		yield return new WaitForEndOfFrame();

		if (_showDebugLogs)
		{
		}
		Destroy(combineMeshFilter.gameObject);

		yield break;
	}

	private MergedMeshData GetMergedMeshDataForObject(MeshMergeObject obj)
	{
		MergedMeshData key = new MergedMeshData(0);

		var mat = obj.meshRenderer.sharedMaterial;
		// A returned key with meshCount zero means no merged mesh was found for this object.
		if (mat != null && combinedMeshMap.ContainsKey(obj.Key))
		{
			List<MergedMeshData> meshData = combinedMeshMap[obj.Key];

			foreach (MergedMeshData mmd in meshData)
			{
				if (mmd.combinedMesh == obj.MergedMesh)
				{
					key = mmd;
					break;
				}
			}

			if (key.meshCount == 0 && meshData.Count > 0)
			{
				// Fall back to the first merged mesh for this key
				key = meshData[0];
			}
		}

		return key;
	}

	private bool IsMirrored(Transform transform)
	{
		var lossy = transform.lossyScale;

		// Counts as mirrored only when exactly one of x and z is negative. The y scale is ignored,
		// and both negative counts as not mirrored.
		return (lossy.x < -Mathf.Epsilon && lossy.z > Mathf.Epsilon)
		|| (lossy.z < -Mathf.Epsilon && lossy.x > Mathf.Epsilon);
	}

	private IEnumerable<string> GenerateMeshesFromQueue()
	{
		// The keys are snapshotted because entries are removed and added while the loop runs.
		List<MergedMeshData> keyBuffer = new List<MergedMeshData>(_meshGenerationQueue.Keys);
		foreach (MergedMeshData mergedMeshKey in keyBuffer)
		{
			// Grab our temporary key to use, this will easily persist
			MergedMeshData workingMesh = mergedMeshKey;

			List<MeshMergeObject> meshesToCombine = _meshGenerationQueue.ContainsKey(workingMesh) ? _meshGenerationQueue[workingMesh].meshesToCombine : null;

			// The entry is removed before work starts, so a failure cannot leave it queued
			// forever.
			_meshGenerationQueue.Remove(mergedMeshKey);

			if (meshesToCombine == null || (meshesToCombine != null && meshesToCombine.Count <= 0))
			{
				continue;
			}

			bool meshGenerated = false;

			// Validate each item
			if (ValidateMeshesToCombine(meshesToCombine))
			{
				Material keyMaterial = meshesToCombine[0].meshRenderer.sharedMaterial;
				// Delete the old combined mesh, it's stale
				DeleteMeshData(workingMesh, keyMaterial, true);

				// Create our new mesh
				MergedMeshData newMeshData = GenerateCombinedMeshWithMaterial(meshesToCombine, keyMaterial);
				AddMergedMeshData(newMeshData, keyMaterial);

				meshGenerated = true;
			}

			// If we couldn't generate a mesh, something probably went wrong at some point in validation
			if (!meshGenerated)
			{
				// Failed to generate the mesh, something went wrong
				// Fix any issues with the merge data
				if (meshesToCombine.Count > 0)
				{
					FixMergeData(workingMesh, meshesToCombine);
				}
				else
				{
					// The mesh has been depleted by the fix merge data
					if (workingMesh.combinedMesh != null)
					{
						Debug.LogError("Orphaned Merged Mesh Detected during generation! Deleting its current combined mesh!");
						DeleteMeshData(workingMesh, null, true);
					}
				}
			}

			yield return _showDebugLogs && meshGenerated ? "Generated new mesh for " + meshesToCombine.Count + " items" : null;
		}
	}

	private MergedMeshData GenerateCombinedMeshWithMaterial(List<MeshMergeObject> meshesToCombine, Material meshMaterial)
	{
		// Arrays are sized to the input list. If an object throws below, its slot stays null with
		// a zero range.
		MergedMeshData key = new MergedMeshData(meshesToCombine.Count);

		List<CombineInstance> combineList = new List<CombineInstance>();

		int vertStart = 0;
		int triangleStart = 0;

		int keyIndex = 0;
		
		List<Mesh> revertOderMeshes = new List<Mesh>();

		// Create Combine Instances and Range data
		foreach (MeshMergeObject m in meshesToCombine)
		{
			try
			{
				Transform transform = m.meshFilter.transform;
				bool mirrored = IsMirrored(transform);

				CombineInstance ci = new CombineInstance();
				ci.mesh = m.meshFilter.sharedMesh;
				if (mirrored)
				{
					if (!revertOderMeshes.Contains(ci.mesh))
					{
						int[] reversedTris = ci.mesh.triangles;
						Array.Reverse(reversedTris);
						ci.mesh.triangles = reversedTris;
						revertOderMeshes.Add(ci.mesh);
					}

				}

				// These can sometimes mess up the mesh, they don't always need to be here
				ci.mesh.colors = null;
				ci.mesh.colors32 = null;
				ci.mesh.tangents = null;
				ci.mesh.uv2 = null;

				ci.transform = transform.localToWorldMatrix;
				combineList.Add(ci);

				// Combine the old mesh into the new mesh
				int vertStartTracker = vertStart;
				// Offsets accumulate in list order, which is also the order CombineMeshes appends
				// the instances.
				vertStart += ci.mesh.vertexCount;

				int trianglesStartTracker = triangleStart;
				triangleStart += ci.mesh.triangles.Length;

				// Keep track of our mesh ranges
				Vector4 range = new Vector4(vertStartTracker, vertStart, trianglesStartTracker, triangleStart);

				key.meshMergeObjects[keyIndex] = m;
				key.meshMergeRanges[keyIndex] = range;
				keyIndex++;
			}
			catch (Exception e)
			{
				Debug.LogError("Error trying to merge mesh for object: " + e.Message + "\n" + e.StackTrace);
			}
		}

		// Create our mesh render object
		GameObject combinedMesh = new GameObject("CombinedMesh_" + (meshMaterial != null ? meshMaterial.name : string.Empty));

		// Set parent 
		combinedMesh.transform.parent = gameObject.transform;
		// The combined object takes its layer from the first object only.
		combinedMesh.layer = meshesToCombine[0].gameObject.layer;

		Mesh generatedMesh = new Mesh();
		generatedMesh.CombineMeshes(combineList.ToArray());
		// MarkDynamic is used because later ModifyVerts and ModifyTris edits rewrite this mesh.
		generatedMesh.MarkDynamic();	// Since we generate this once, we need to do it more than once

		int manualIndexCheck = 0;
		int indexCheck = 0;

		for (int mIndex = 0; mIndex < combineList.Count; mIndex++)
		{
			manualIndexCheck += key.meshMergeObjects[mIndex].meshFilter.sharedMesh.triangles.Length;
			indexCheck += combineList[mIndex].mesh.triangles.Length;
		}

		if (manualIndexCheck != indexCheck || manualIndexCheck != generatedMesh.triangles.Length)
		{
			Debug.LogError("Triangle counts do not match when merging " + combinedMesh.name + " !");

			Mesh checkCombine = new Mesh();
			// Recombining with one submesh per instance gives each instance's actual index count.
			// Any difference is then added to the z/w ranges of that mesh and every mesh after it.
			checkCombine.CombineMeshes(combineList.ToArray(), false, true);

			int combinedCount = 0;
			indexCheck = 0;
			for (int mIndex = 0; mIndex < checkCombine.subMeshCount; mIndex++)
			{
				combinedCount += checkCombine.GetTriangles(mIndex).Length;
				indexCheck += combineList[mIndex].mesh.triangles.Length;

				int diff = indexCheck - combinedCount;
				if (diff != 0)
				{
					Debug.LogError("Triangle count does not match at " + meshesToCombine[mIndex].gameObject.name + " !");
					// Fix the range data for the following meshes
					for (int fix = mIndex; fix < key.meshMergeRanges.Length; ++fix)
					{
						Vector4 temp = key.meshMergeRanges[fix];
						temp.z += diff;
						temp.w += diff;
						key.meshMergeRanges[fix] = temp;
					}

					combinedCount += diff;
				}
			}
		}

		foreach (Mesh currentMesh in revertOderMeshes)
		{
			int[] restoredTris = currentMesh.triangles;
			Array.Reverse(restoredTris);
			currentMesh.triangles = restoredTris;
		}

		generatedMesh.name = combinedMesh.name;

		MeshFilter meshFilter = combinedMesh.AddComponent<MeshFilter>();
		meshFilter.sharedMesh = generatedMesh;

		MeshRenderer meshRenderer = combinedMesh.AddComponent<MeshRenderer>();
		meshRenderer.sharedMaterial = meshMaterial;

		key.combinedMeshFilter = meshFilter;

		return key;
	}

	private void AddMergedMeshData(MergedMeshData mergedMesh, Material mergedMeshMaterial)
	{
		if (_showDebugLogs)
		{
		}

		if (mergedMeshMaterial != null && !combinedMeshMap.ContainsKey(mergedMeshMaterial.name))
		{
			combinedMeshMap[mergedMeshMaterial.name] = new List<MergedMeshData>();
		}

		if (mergedMeshMaterial != null)
		{
			combinedMeshMap[mergedMeshMaterial.name].Add(mergedMesh);
		}

		Dictionary<MeshMergeObject, Vector4> newDataMap = new Dictionary<MeshMergeObject, Vector4>();

		for (int i = 0; i < mergedMesh.meshCount; i++)
		{
			MeshMergeObject mmo = mergedMesh.meshMergeObjects[i];
			if (mmo != null)
			{
				// An object listed twice keeps only its first range.
				if (newDataMap.ContainsKey(mmo))
				{
					Debug.LogError("Failed to add " + mmo.gameObject.name + " because it has already been added to the range map!");
				}
				else
				{
					newDataMap.Add(mmo, mergedMesh.meshMergeRanges[i]);
				}
			}
		}

		// Fire off completion handler
		if (OnMeshAdded != null && mergedMesh.combinedMesh.vertexCount > 0)
		{
			OnMeshAdded(mergedMesh.combinedMesh, newDataMap);
		}
	}

	private bool ValidateMeshesToCombine(List<MeshMergeObject> meshesToCombine)
	{
		bool valid = true;
		bool objectInvalid = false;
		MeshMergeObject validObj = null;

		for (int i = 0; i < meshesToCombine.Count; i++)
		{
			MeshMergeObject obj = meshesToCombine[i];

			// Null objects fail the group without being requeued, because only objects that still
			// exist can be merged again.
			if (obj == null || obj.meshRenderer == null)
			{
				valid = false;
			}
			else if (!ValidateMeshMergeObject(obj))
			{
				_needRecombine.Add(obj);
				valid = false;
				objectInvalid = true;
			}
			else
			{
				validObj = obj;
			}
		}

		// If only null entries failed, one surviving object is requeued, so the group is rebuilt
		// from what is left.
		if (!valid && !objectInvalid && validObj != null)
		{
			_needRecombine.Add(validObj);
		}

		return valid;
	}

	private bool ValidateMeshMergeObject(MeshMergeObject mmo)
	{
		bool valid = true;

		// Make sure the combine object gets removed if it's hash doesn't make
		// sense, ie user has change the transform of the object after making
		// it static/ being set as static. 
		if (mmo == null
			|| mmo.meshRenderer == null
			|| mmo.TransformHash != mmo.GetTransformHash()
			|| !mmo.enabled
			|| !mmo.gameObject.activeInHierarchy
			|| CheckForInvalidMatrix(mmo.transform.localToWorldMatrix)
		)
		{
			valid = false;
		}

		return valid;
	}

	private bool CheckForInvalidMatrix(Matrix4x4 theMatrix)
	{
		// All three diagonal entries being zero is treated as a collapsed transform, for example
		// zero scale.
		if (theMatrix.m00 == 0 && theMatrix.m11 == 0 && theMatrix.m22 == 0)
		{
			return true;
		}
		return false;
	}

	private void FixMergeData(MergedMeshData workingMesh, List<MeshMergeObject> meshesToCombine)
	{
		Material keyMaterial = null;
		MergedMeshData goodData = new MergedMeshData(meshesToCombine.Count);
		// The old filter is kept, so the rebuilt entry still points at the existing combined mesh.
		goodData.combinedMeshFilter = workingMesh.combinedMeshFilter;	// Make sure this gets the mesh

		int goodIndex = 0;
		for (int x = 0; x < meshesToCombine.Count; x++)
		{
			MeshMergeObject obj = meshesToCombine[x];
			if (obj != null && obj.meshRenderer != null)
			{
				if (keyMaterial == null)
				{
					keyMaterial = obj.meshRenderer.sharedMaterial;
				}

				goodData.meshMergeObjects[goodIndex] = obj;

				// Objects beyond the old meshCount have no stored range and keep a zero range.
				if (x < workingMesh.meshCount)
				{
					// Copy over range data, it should still be valid
					goodData.meshMergeRanges[goodIndex] = workingMesh.meshMergeRanges[x];
				}

				goodIndex++;
			}
			else if (obj != null && obj.gameObject == null)
			{
			}
		}

		goodData.meshCount = goodIndex;

		// When nothing is left, only the GameObject is scheduled for destruction. The map entry is
		// not removed here.
		if (goodData.meshCount == 0)
		{
			// No objects left in our key
			if (workingMesh.combinedMeshFilter != null)
			{
				StartCoroutine(DelayedDestroy(workingMesh.combinedMeshFilter));
			}
		}
		else if (keyMaterial == null)
		{
			// Something went wrong here, no materials available to look up
			DeleteMeshData(workingMesh, keyMaterial, true);
		}
		else if (combinedMeshMap.ContainsKey(keyMaterial.name))
		{
			// Replace our combined mesh with the key we've generated to be sure
			// we have as little bad datas as possible
			DeleteMeshData(workingMesh, keyMaterial, false);

			combinedMeshMap[keyMaterial.name].Add(goodData);
			if (_showDebugLogs)
			{
			}
		}
	}
	#endregion
}
