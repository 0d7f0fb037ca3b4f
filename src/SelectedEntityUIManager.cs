using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marks the entities whose dialogs are open as selected: each selected entity carries a copy of
/// selectionIndicatorPrefab (when set) until it is deselected. It lives on the UI root and is
/// added there on first use.
/// </summary>
public class SelectedEntityUIManager : MonoBehaviour
{
	private static SelectedEntityUIManager _instance;

	public GameObject selectionIndicatorPrefab;

	private readonly Dictionary<GameObject, GameObject> _selected = new Dictionary<GameObject, GameObject>();

	public static SelectedEntityUIManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<SelectedEntityUIManager>();
				if (_instance == null && SVUIManager.Instance != null)
				{
					_instance = SVUIManager.Instance.gameObject.AddComponent<SelectedEntityUIManager>();
				}
			}
			return _instance;
		}
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public void SelectEntity(GameObject entity)
	{
		if (entity == null || _selected.ContainsKey(entity))
		{
			return;
		}
		GameObject indicator = null;
		if (selectionIndicatorPrefab != null)
		{
			indicator = (GameObject)Instantiate(selectionIndicatorPrefab);
			indicator.transform.parent = entity.transform;
			indicator.transform.localPosition = Vector3.zero;
		}
		_selected[entity] = indicator;
	}

	public void DeselectEntity(GameObject entity)
	{
		GameObject indicator;
		if (entity == null || !_selected.TryGetValue(entity, out indicator))
		{
			return;
		}
		_selected.Remove(entity);
		if (indicator != null)
		{
			Destroy(indicator);
		}
	}
}
