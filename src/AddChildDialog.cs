using UnityEngine;

/// <summary>
/// Class for prefabs housing a child object's UI, so that they can be added later with NGUITools.AddChild().
/// </summary>
public class AddChildDialog : CityUIDialog
{
	protected override void Awake()
	{
		// base.Awake runs first, and NGUITools.AddChild parents the instance and gives it this
		// object's layer.
		base.Awake();
		// Add a child with the specified prefab. Using AddChild() lets our UI know about it.
		if(_childPrefab != null)
		{
			NGUITools.AddChild(gameObject, _childPrefab);
		}
	}
	
	[SerializeField]
	protected GameObject _childPrefab = null;
}
