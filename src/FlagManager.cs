using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Puts flags on building models: one flag (the flag prefab) under each named node of the model,
/// and turns them all to fly with the wind. Made on first use.
/// </summary>
public class FlagManager : MonoBehaviour
{
	public const string FLAG_PREFAB_PATH = "Prefabs/Props/Flag";

	/// <summary>The wind's heading in degrees about the up axis, in world space.</summary>
	public float windHeading = 45f;

	private static FlagManager _instance;
	private GameObject _flagPrefab;

	public static FlagManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<FlagManager>();
				if (_instance == null)
				{
					_instance = new GameObject("FlagManager").AddComponent<FlagManager>();
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// A flag under each of model's nodes named in nodeNames (nodes the model lacks get none).
	/// </summary>
	public List<GameObject> SpawnFlags(GameObject model, string[] nodeNames)
	{
		List<GameObject> flags = new List<GameObject>();
		if (model == null || nodeNames == null)
		{
			return flags;
		}
		if (_flagPrefab == null)
		{
			_flagPrefab = SVAssetManager.Load<GameObject>(FLAG_PREFAB_PATH);
			if (_flagPrefab == null)
			{
				return flags;
			}
		}
		foreach (string nodeName in nodeNames)
		{
			Transform node = string.IsNullOrEmpty(nodeName) ? null : UIHelper.FindInChildren(model.transform, nodeName);
			if (node == null)
			{
				continue;
			}
			GameObject flag = Instantiate(_flagPrefab) as GameObject;
			flag.transform.parent = node;
			flag.transform.localPosition = Vector3.zero;
			flag.transform.localScale = Vector3.one;
			flags.Add(flag);
		}
		return flags;
	}

	/// <summary>
	/// Turns each flag to fly along the wind, whatever the model's own heading.
	/// </summary>
	public void RotateFlags(GameObject model, List<GameObject> flags)
	{
		if (flags == null)
		{
			return;
		}
		Quaternion wind = Quaternion.Euler(0f, windHeading, 0f);
		foreach (GameObject flag in flags)
		{
			if (flag != null)
			{
				flag.transform.rotation = wind;
			}
		}
	}
}
