/*
 * Creates a child instance of a model prefab when the component wakes and prepares it for the
 * scene. The instance takes this object's layer and is placed at the parent's origin. It gets the
 * listed animation clips and tags each mesh with MeshMergeObject, and it may lose its backface
 * parts. If a QueueAnimation sits on the same object, the instance's animation is handed to it.
 * Backface removal is also exposed as static methods for other model instances.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModelReference : MonoBehaviour
{
	[SerializeField] protected GameObject _modelPrefab;
	[SerializeField] protected List<AnimationClip> _animations;
	/// <summary>
	/// Null until Awake instantiates the prefab, and stays null when no prefab is set.
	/// </summary>
	private GameObject _modelInstance;
	
	public GameObject ModelPrefab { get { return _modelPrefab; } set { _modelPrefab = value; } }
	public List<AnimationClip> Animations { get { return _animations; } set { _animations = value; } }
	
	public bool IsModelInstantiated
	{
		get { return _modelInstance != null; }
	}
	
	public GameObject ModelInstance
	{
		get { return _modelInstance; }	
	}
	
	private void Awake()
	{
		// With no prefab nothing is created and IsModelInstantiated stays false.
		if (_modelPrefab != null)
		{
			Instantiate(base.gameObject.transform);
		}
	}
	
	private void Instantiate(Transform parent)
	{
		_modelInstance = (GameObject)GameObject.Instantiate(_modelPrefab);
		
		//GameObject does not have a 'layer' assigned
		//Need to manually ensure that for other layer based operations will work as expected(MaterialInvalidationLayers)
		SVGameObjectUtil.SetAllLayers(_modelInstance.transform, base.gameObject.layer);
		
		// The instance is parented under the given transform, and localPosition zero puts it on
		// that transform's origin.
		_modelInstance.transform.parent = parent;
		_modelInstance.transform.localPosition = Vector3.zero;
		
	    // An Animation component is ensured only when a clip list exists. An empty list still adds
	    // the component and sets its culling type.
	    if (_animations != null)
		{
			Animation animationComponent = _modelInstance.GetComponent<Animation>();
			if( animationComponent == null )
			{
				animationComponent = _modelInstance.AddComponent<Animation>();
			}
	            
			for (int i = 0; i < _animations.Count; ++i)
			{
	        	AnimationClip clip = _animations[i];
				
				if (clip != null)
				{
		        	animationComponent.AddClip(clip, clip.name);
				}
				else
				{
					// A null entry is logged with its index and skipped, and the remaining clips
					// are still added.
					Debug.LogError("Null AnimationClip in ModelReference at index " + i.ToString() + 
									" on game object " + parent.gameObject.name);
				}
			}
			
			// BasedOnRenderers stops the animation from playing while the model's renderers are
			// not visible.
			animationComponent.cullingType = AnimationCullingType.BasedOnRenderers;
		}
		
		MeshFilter[] meshFilters = SVGameObjectUtil.GetAllComponents<MeshFilter>( _modelInstance );
		
		foreach(MeshFilter filter in meshFilters )
		{
			filter.gameObject.AddComponent<MeshMergeObject>();
		}
		
		CheckRemoveBackfaces (parent, _modelInstance);

        // Target is whatever Animation the instance has, which is null when no clip list was set
        // and the prefab had none.
        QueueAnimation queuedAnimation = GetComponent<QueueAnimation>();
        if (queuedAnimation != null)
		{
            queuedAnimation.Target = _modelInstance.GetComponent<Animation>();
            queuedAnimation.Setup();
        }
	}
	
	/// <summary>
	/// Shared scratch list reused by every RemoveBackfaces call and cleared at the start of each
	/// one.
	/// </summary>
	private static List<Transform> _transforms = new List<Transform>();
	
	/// <summary>
	/// Removes backfaces only when a current camera exists with shadows off, a parent is given, and
	/// that parent either has no BuildingRotation or cannot rotate in 90-degree steps.
	/// </summary>
	public static void CheckRemoveBackfaces(Transform parent, GameObject modelInstance)
	{
        RalraVioCamera cam = RalraVioCamera.Current;
        if (cam != null && !cam.ShadowsEnabled && parent != null)
		{
            BuildingRotation rotator = parent.GetComponent<BuildingRotation>();
			if (rotator == null || !rotator.CanBeRotatedBy90DegreeIncrements)
			{
                RemoveBackfaces (modelInstance);
            }
        }
	}
	
	/// <summary>
	/// Destroys each object under the instance whose name contains "backface". Unity defers Destroy
	/// until the end of the frame.
	/// </summary>
	public static void RemoveBackfaces(GameObject modelInstance)
	{
		_transforms.Clear();
		SVGameObjectUtil.GetTransformsByNameSubstring(
			modelInstance.transform, 
			 "backface", 
			ref _transforms );
		
		for(int i = 0; i < _transforms.Count; i++)
		{
			GameObject.Destroy( _transforms[i].gameObject );
		}
	}
}
