/*
 * Street tile that picks its road mesh from which of its four sides are open. It keeps that mesh's
 * material, and its membership in the connected or disconnected merged meshes, in step with its
 * connection state. Start waits until WorldCellManager reports it is initialized, then Init caches
 * the shared prefab table and calls EnableSides. EnableSides encodes the sides into an index,
 * replaces the child mesh with an instance of that prefab and applies the connection state.
 * Setting IsConnected or IsEditable only does work when the value changes.
 */
using System.Collections;
using UnityEngine;

public class StreetTile : MonoBehaviour, IMeshReference
{
	/// <summary>
	/// GetTileId reads entries as 0 or 1, and GetNumOpenSides counts an entry as open when it is
	/// greater than zero.
	/// </summary>
	[System.NonSerialized]
	[HideInInspector]
	public int[] sides; //north, east, south west

	public int tileId;
	/// <summary>
	/// Static, so it is filled once from the WorldCellManager and shared by every tile.
	/// </summary>
	private static Transform[] _streetsPrefabs;
	private GameObject _activeMesh;

	[SerializeField] protected HoldToEdit _holdToEditScript;
	[SerializeField] protected VertexAnimator _vertexAnimator;

	private bool _isEditable;
	public bool IsEditable
	{
		get{ return _isEditable; }
		set
		{
			// Collider and HoldToEdit toggling only runs on a change; the field starts false and
			// Awake sets true, so that first set enables them.
			if (_isEditable != value)
			{
				BoxCollider[] colliders = gameObject.GetComponents<BoxCollider>();
				if (colliders != null)
				{
					foreach (BoxCollider collider in colliders)
					{
						collider.enabled = value;
					}
				}
				if (_holdToEditScript != null)
				{
					_holdToEditScript.enabled = value;
				}
			}
			_isEditable = value;
		}
	}
	
	public MeshRenderer Renderer{ get; set;}
	public MeshFilter Filter{ get; set;}
	
	protected bool _connected = true;
	public bool IsConnected
	{
		get{ return _connected;}
		set{ if(_connected != value)
			{
				_connected = value;
				UpdateMesh(_connected);
			}
		}
	}
	
	public void Awake()
	{
		IsEditable = true;
		sides = new int[4];
	}
	
	public IEnumerator Start()
	{
		while(!WorldCellManager.Initialized)
		{
			yield return new WaitForEndOfFrame();
		}
		
		gameObject.name = "street";
		Init();
		WorldCellManager.StreetsManagerInitialized += HandleWorldCellManagerInitialized;
	}

	void OnDestroy()
	{
		WorldCellManager.StreetsManagerInitialized -= HandleWorldCellManagerInitialized;
	}
	
	public void HandleWorldCellManagerInitialized()
	{
	}
	
	public virtual void Init()
	{
		_connected = true;
		WorldCellManager wcManager = WorldCellManager.Instance;
		if(_streetsPrefabs == null)
		{
			_streetsPrefabs = wcManager != null ? wcManager.streetPrefabs : null;
			
		}
		
		
		if(_streetsPrefabs != null)
		{
			EnableSides();
		}
		else
		{
			Debug.LogError("Streets prefabs still null after waiting for WorldCellManager to initialize. Something has gone horribly wrong.");
		}
	}
	
	public void HideSegment()
	{
		if(transform.childCount > 0)
		{
			int numChildren = transform.childCount;
			for(int i=0; i<numChildren; i++)
			{
				// Index 0 is taken each pass because the child is detached right after Destroy,
				// which shifts the next child to the front; Destroy alone is deferred and would
				// leave it in place.
				Transform child = transform.GetChild(0);
				MeshMergeObject meshMergeObject = child.gameObject.GetComponent<MeshMergeObject>();
				
				if (meshMergeObject != null)
				{
					meshMergeObject.WillDestroy();
				}

				Destroy(child.gameObject);
				child.parent = null;
			}
		}
		_activeMesh = null;
	}
	
	public virtual void EnableSides()
	{
		int id = this.GetTileId();
		if(_activeMesh == null || id != tileId)
		{
			if(_streetsPrefabs != null && id < _streetsPrefabs.Length && gameObject.activeInHierarchy)
			{
				tileId = id;
				
				HideSegment();

				if(transform.childCount > 0)
				{
					Debug.LogError("There are " + transform.childCount+ " children left!");
				}
				
				if(_streetsPrefabs[tileId] != null)
				{
					_activeMesh = ((Transform)Instantiate(_streetsPrefabs[tileId])).gameObject;

					// Reset the vertex colors:
					if(_vertexAnimator != null)
					{
						_vertexAnimator.ResetRenderers();
					}

					transform.localScale = Vector3.one;
					_activeMesh.transform.parent = transform;
					_activeMesh.transform.localPosition = Vector3.zero;
					Filter = _activeMesh.GetComponentInChildren<MeshFilter>();
					Renderer = _activeMesh.GetComponentInChildren<MeshRenderer>();
					UpdateMesh(IsConnected);
				}
			}
		}
	}
	
	public bool IsIntersection()
	{
		return GetNumOpenSides() >= 3;
	}
	
	public int GetNumOpenSides()
	{
		int openSides = 0;
		for(int i=0;i<sides.Length;i++)
		{
			if(sides[i] > 0)
			{
				openSides++;
			}
		}
		return openSides;
	}
	
	private int GetTileId()
	{
		// Packs the four sides into bits with north lowest: open north and south gives 1 | 4 = 5,
		// which indexes _streetsPrefabs.
		return (sides [0]) | (sides [1] << 1) | (sides [2] <<2 ) | (sides [3] << 3);
	}
	
	public virtual void UpdateMesh(bool connected)
	{
		if(_activeMesh != null)
		{
			if(Renderer != null)
			{
				Material material = connected ? WorldCellManager.Instance.ConnectedMaterial : WorldCellManager.Instance.DisconnectedMaterial;
				if(material != null)
				{
					Renderer.sharedMaterial = material;
				}
			}
			if(WorldCellManager.Instance != null)
			{
				if(connected)
				{
					// Puts the tile into exactly one of the two merged meshes, adding it only if
					// it is not already present.
					if(!WorldCellManager.Instance.connectedMesh.ContainsMesh(this))
					{
						WorldCellManager.Instance.connectedMesh.AddMesh(this);
					}
					WorldCellManager.Instance.disconnectedMesh.RemoveMesh(this);
				}
				else
				{
					if(!WorldCellManager.Instance.disconnectedMesh.ContainsMesh(this))
					{
						WorldCellManager.Instance.disconnectedMesh.AddMesh(this);
					}
					WorldCellManager.Instance.connectedMesh.RemoveMesh(this);
				}
			}
		}
	}
}
