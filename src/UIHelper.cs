using UnityEngine;

/// <summary>
/// UI helpers: icons, lookups in a hierarchy, anchoring, and mapping world and screen positions
/// into the UI's own space (pixels of the full-screen UI, centred on the screen).
/// </summary>
public static class UIHelper
{
	private const int kCurvedPathPoints = 10;
	private const float kCurvedPathLift = 0.25f;

	/// <summary>
	/// Shows the named icon on the sprite, taking the atlas that holds it. False, leaving the sprite
	/// unchanged, when no atlas has that icon.
	/// </summary>
	public static bool SetIcon(this UISprite sprite, string iconName)
	{
		if (sprite == null || string.IsNullOrEmpty(iconName) || SVUIManager.Instance == null)
		{
			return false;
		}
		UIAtlas atlas = SVUIManager.Instance.GetAtlasForSpriteName(iconName);
		if (atlas == null)
		{
			return false;
		}
		sprite.atlas = atlas;
		sprite.spriteName = iconName;
		return true;
	}

	/// <summary>
	/// As SetIcon; a size above 0 also makes the sprite that many pixels wide and high.
	/// </summary>
	public static bool SetIcon(UISprite sprite, string iconName, float size)
	{
		if (!SetIcon(sprite, iconName))
		{
			return false;
		}
		if (size > 0f)
		{
			sprite.width = Mathf.RoundToInt(size);
			sprite.height = Mathf.RoundToInt(size);
		}
		return true;
	}

	/// <summary>
	/// Shows the icon of the item with the given id. A size above 0 also makes the sprite that many
	/// pixels wide and high.
	/// </summary>
	public static bool SetIconForProtoItem(UISprite sprite, string itemId, float size = 0f)
	{
		ProtoItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(itemId);
		if (item == null || !SetIcon(sprite, item.icon))
		{
			return false;
		}
		if (size > 0f)
		{
			sprite.width = Mathf.RoundToInt(size);
			sprite.height = Mathf.RoundToInt(size);
		}
		return true;
	}

	/// <summary>
	/// The descendant at the given path ("a/b"), or else the first descendant with that name
	/// (depth first); null when there is none.
	/// </summary>
	public static Transform FindInChildren(Transform parent, string name)
	{
		if (parent == null || string.IsNullOrEmpty(name))
		{
			return null;
		}
		if (name.IndexOf('/') >= 0)
		{
			return parent.Find(name);
		}
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (child.name == name)
			{
				return child;
			}
			Transform found = FindInChildren(child, name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// The game object of FindInChildren, or null.
	/// </summary>
	public static GameObject FindInChildren(GameObject parent, string name)
	{
		Transform found = parent == null ? null : FindInChildren(parent.transform, name);
		return found == null ? null : found.gameObject;
	}

	/// <summary>
	/// The T on the object of FindInChildren, or null.
	/// </summary>
	public static T FindInChildren<T>(GameObject parent, string name) where T : Component
	{
		GameObject child = FindInChildren(parent, name);
		return child != null ? child.GetComponent<T>() : null;
	}

	/// <summary>
	/// Sets the text (null as empty) of the label on the object of FindInChildren, if there is one.
	/// </summary>
	public static void SetChildLabel(GameObject parent, string name, string text)
	{
		UILabel label = FindInChildren<UILabel>(parent, name);
		if (label != null)
		{
			label.text = text ?? string.Empty;
		}
	}

	/// <summary>
	/// The first descendant whose name ends with ending (depth first), or null.
	/// </summary>
	public static GameObject GetChildByEnding(GameObject parent, string ending)
	{
		if (parent == null)
		{
			return null;
		}
		Transform parentTransform = parent.transform;
		for (int i = 0; i < parentTransform.childCount; i++)
		{
			Transform child = parentTransform.GetChild(i);
			if (child.name.EndsWith(ending))
			{
				return child.gameObject;
			}
			GameObject found = GetChildByEnding(child.gameObject, ending);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Anchors all four edges of rect to the edges of target, so it fills target.
	/// </summary>
	public static void SetAnchors(UIRect rect, UIRect target)
	{
		if (rect == null || target == null)
		{
			return;
		}
		Transform targetTransform = target.transform;
		rect.leftAnchor.Set(targetTransform, 0f, 0f);
		rect.rightAnchor.Set(targetTransform, 1f, 0f);
		rect.bottomAnchor.Set(targetTransform, 0f, 0f);
		rect.topAnchor.Set(targetTransform, 1f, 0f);
		rect.ResetAnchors();
		rect.UpdateAnchors();
	}

	/// <summary>
	/// Destroys every child of the object. They are detached at once, so the parent counts no
	/// children from now on.
	/// </summary>
	public static void RemoveAllChildren(GameObject parent)
	{
		if (parent == null)
		{
			return;
		}
		Transform parentTransform = parent.transform;
		while (parentTransform.childCount > 0)
		{
			Transform child = parentTransform.GetChild(parentTransform.childCount - 1);
			child.SetParent(null);
			Object.Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// The middle of the given screen edge in UI space: Top of a 1136x640 UI is (0, 320). None and
	/// Auto give the centre.
	/// </summary>
	public static Vector3 PositionForScreenAnchor(UIScreenAnchor anchor)
	{
		Vector3 halfScreen = SVUIManager.Instance.FullScreenDimensions * 0.5f;
		switch (anchor)
		{
			case UIScreenAnchor.Top:
				return new Vector3(0f, halfScreen.y, 0f);
			case UIScreenAnchor.Bottom:
				return new Vector3(0f, -halfScreen.y, 0f);
			case UIScreenAnchor.Right:
				return new Vector3(halfScreen.x, 0f, 0f);
			case UIScreenAnchor.Left:
				return new Vector3(-halfScreen.x, 0f, 0f);
			default:
				return Vector3.zero;
		}
	}

	/// <summary>
	/// Where a world position shows on screen, in UI space (0 at the screen centre, z 0).
	/// </summary>
	public static Vector3 WorldToScreenPoint(Vector3 worldPosition)
	{
		Camera camera = Camera.main;
		if (camera == null || Screen.width <= 0 || Screen.height <= 0)
		{
			return Vector3.zero;
		}
		Vector3 screen = camera.WorldToScreenPoint(worldPosition);
		Vector3 uiSize = SVUIManager.Instance.FullScreenDimensions;
		return new Vector3((screen.x / Screen.width - 0.5f) * uiSize.x, (screen.y / Screen.height - 0.5f) * uiSize.y, 0f);
	}

	/// <summary>
	/// Points along an arc from start to end that bows upward (+y) by a quarter of the distance,
	/// starting at start and ending at end.
	/// </summary>
	public static Vector3[] GetCurvedPath(Vector3 start, Vector3 end)
	{
		Vector3 control = (start + end) * 0.5f;
		control.y += Vector3.Distance(start, end) * kCurvedPathLift;

		Vector3[] path = new Vector3[kCurvedPathPoints];
		for (int i = 0; i < kCurvedPathPoints; i++)
		{
			float t = i / (float)(kCurvedPathPoints - 1);
			float u = 1f - t;
			path[i] = start * (u * u) + control * (2f * u * t) + end * (t * t);
		}
		return path;
	}
}
