// Stand-in for NGUI's NGUITools (NGUI UI library stand-in): the helpers the game calls to add UI children, sprites
// and colliders, to destroy objects, and to find the root and components up the hierarchy.
using UnityEngine;

public static class NGUITools
{
	/// <summary>
	/// A new empty child of parent, on the parent's layer, at the parent's origin.
	/// </summary>
	public static GameObject AddChild(GameObject parent)
	{
		GameObject go = new GameObject();
		Attach(parent, go);
		return go;
	}

	/// <summary>
	/// A copy of prefab made a child of parent (named as the prefab, on the parent's layer, at the parent's origin).
	/// </summary>
	public static GameObject AddChild(this GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		go.name = prefab.name;
		Attach(parent, go);
		return go;
	}

	/// <summary>
	/// A new child of parent named after T and carrying a new T.
	/// </summary>
	// The component of type T on go, added first when go has none.
	public static T AddMissingComponent<T>(this GameObject go) where T : Component
	{
		T comp = go.GetComponent<T>();
		return comp != null ? comp : go.AddComponent<T>();
	}

	public static T AddChild<T>(GameObject parent) where T : Component
	{
		GameObject go = AddChild(parent);
		go.name = typeof(T).Name;
		return go.AddComponent<T>();
	}

	private static void Attach(GameObject parent, GameObject go)
	{
		if (parent == null)
		{
			return;
		}
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	/// <summary>
	/// A new sprite child of go showing spriteName from atlas. With depth int.MaxValue the sprite goes above every
	/// widget already under go.
	/// </summary>
	public static UISprite AddSprite(GameObject go, UIAtlas atlas, string spriteName, int depth = int.MaxValue)
	{
		int d = depth == int.MaxValue ? CalculateNextDepth(go) : depth;
		UISprite sprite = AddChild<UISprite>(go);
		sprite.width = 100;
		sprite.height = 100;
		sprite.depth = d;
		sprite.atlas = atlas;
		sprite.spriteName = spriteName;
		return sprite;
	}

	/// <summary>
	/// One more than the highest depth of the widgets under go (0 when there are none).
	/// </summary>
	public static int CalculateNextDepth(GameObject go)
	{
		int depth = -1;
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();
		for (int i = 0; i < widgets.Length; ++i)
		{
			depth = Mathf.Max(depth, widgets[i].depth);
		}
		return depth + 1;
	}

	/// <summary>
	/// Gives go a box collider around the widgets under it, so touches find it; an existing one is resized.
	/// </summary>
	public static BoxCollider AddWidgetCollider(GameObject go)
	{
		if (go == null)
		{
			return null;
		}
		BoxCollider box = go.GetComponent<BoxCollider>();
		if (box == null)
		{
			box = go.AddComponent<BoxCollider>();
			box.isTrigger = true;
		}
		Bounds b = CalculateRelativeWidgetBounds(go.transform);
		box.center = b.center;
		box.size = new Vector3(b.size.x, b.size.y, 0f);
		return box;
	}

	/// <summary>
	/// The box around every widget under root, in root's space.
	/// </summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform root)
	{
		UIWidget[] widgets = root.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0)
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}
		bool first = true;
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		foreach (UIWidget w in widgets)
		{
			foreach (Vector3 corner in w.worldCorners)
			{
				Vector3 p = root.InverseTransformPoint(corner);
				if (first)
				{
					b = new Bounds(p, Vector3.zero);
					first = false;
				}
				else
				{
					b.Encapsulate(p);
				}
			}
		}
		return b;
	}

	/// <summary>
	/// Destroys obj at the end of the frame; a game object leaves its parent at once, so the parent's child count
	/// drops now.
	/// </summary>
	public static void Destroy(Object obj)
	{
		if (obj == null)
		{
			return;
		}
		GameObject go = obj as GameObject;
		if (go != null)
		{
			go.transform.parent = null;
		}
		Object.Destroy(obj);
	}

	/// <summary>
	/// Destroys every child of t.
	/// </summary>
	public static void DestroyChildren(Transform t)
	{
		while (t.childCount > 0)
		{
			Destroy(t.GetChild(0).gameObject);
		}
	}

	/// <summary>
	/// True when mb exists, is enabled and its object is active in the hierarchy.
	/// </summary>
	public static bool GetActive(Behaviour mb)
	{
		return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	/// <summary>
	/// The top-most object above go (go itself when it has no parent).
	/// </summary>
	public static GameObject GetRoot(GameObject go)
	{
		Transform t = go.transform;
		while (t.parent != null)
		{
			t = t.parent;
		}
		return t.gameObject;
	}

	/// <summary>
	/// The first T on go or one of its parents.
	/// </summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null)
		{
			return null;
		}
		Transform t = go.transform;
		while (t != null)
		{
			T comp = t.GetComponent<T>();
			if (comp != null)
			{
				return comp;
			}
			t = t.parent;
		}
		return null;
	}
}
