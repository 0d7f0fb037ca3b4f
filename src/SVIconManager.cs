using UnityEngine;

/// <summary>
/// Finds icons for code outside the UI (particles showing an item's icon): the atlas holding a
/// sprite is the one the UI manager's atlases give for that name.
/// </summary>
public class SVIconManager : MonoBehaviour
{
	private static SVIconManager _instance;

	public static SVIconManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<SVIconManager>();
				if (_instance == null)
				{
					_instance = new GameObject("SVIconManager").AddComponent<SVIconManager>();
				}
			}
			return _instance;
		}
	}

	/// <summary>The atlas with a sprite of that name, or null.</summary>
	public UIAtlas GetAtlasForSpriteName(string spriteName)
	{
		if (string.IsNullOrEmpty(spriteName) || SVUIManager.Instance == null)
		{
			return null;
		}
		return SVUIManager.Instance.GetAtlasForSpriteName(spriteName);
	}
}
