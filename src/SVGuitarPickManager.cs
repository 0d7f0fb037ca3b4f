using UnityEngine;

/// <summary>
/// Makes picks and holds them in one UI panel (PickParentPanel) under the UI root, where each
/// follows its target on screen. Hiding the panel hides every pick; clicking can be switched off
/// for all picks at once.
/// </summary>
public class SVGuitarPickManager : MonoBehaviour
{
	/// <summary>
	/// How high over a target without a box collider a pick floats: ten tiles (of 20 units).
	/// </summary>
	public const float STANDARD_PICK_HEIGHT = 200f;

	public delegate void PickAddedHandler(SVGuitarPick pick, GameObject target);

	private static SVGuitarPickManager _instance;

	public UIPanel PickParentPanel;

	/// <summary>
	/// Debug builds show every pick's container; off here.
	/// </summary>
	public bool DebugPicksEnabled;

	/// <summary>
	/// Raised for every pick SpawnCustomPick makes, with the object it floats over.
	/// </summary>
	public event PickAddedHandler OnPickAdded;

	public static SVGuitarPickManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<SVGuitarPickManager>();
			}
			return _instance;
		}
	}

	public bool PicksVisible { get; private set; }

	public bool PickClickingEnabled { get; private set; }

	private void Awake()
	{
		if (_instance == null || _instance == this)
		{
			_instance = this;
		}
		PicksVisible = true;
		PickClickingEnabled = true;
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	private UIPanel GetPanel()
	{
		if (PickParentPanel == null)
		{
			SVUIManager ui = SVUIManager.Instance;
			GameObject parent = ui != null ? ui.Root.gameObject : gameObject;
			GameObject panelObject = NGUITools.AddChild(parent);
			panelObject.name = "PickParentPanel";
			panelObject.layer = SVUIManager.UI_LAYER;
			PickParentPanel = panelObject.AddComponent<UIPanel>();
			panelObject.SetActive(PicksVisible);
		}
		return PickParentPanel;
	}

	/// <summary>
	/// Shows or hides every pick.
	/// </summary>
	public void SetPicksEnabled(bool enabled)
	{
		PicksVisible = enabled;
		GetPanel().gameObject.SetActive(enabled);
	}

	public void enablePickClicking()
	{
		PickClickingEnabled = true;
	}

	public void disablePickClicking()
	{
		PickClickingEnabled = false;
	}

	/// <summary>
	/// A bare object for a pick that is put together by hand.
	/// </summary>
	public GameObject CreateEmptyPick()
	{
		return new GameObject("EmptyPick");
	}

	/// <summary>
	/// Makes a pick from pickPrefab in the pick panel, floating height units over target (on
	/// the UI, through its SVUIFollowTarget, added if the prefab has none). A non-empty iconName
	/// goes on its icon. The pick is left active only when active is set. Null (logged) without a
	/// prefab or if the prefab is no pick.
	/// </summary>
	public SVGuitarPick SpawnCustomPick(Transform target, float height, string iconName, GameObject pickPrefab, bool active = false)
	{
		if (pickPrefab == null)
		{
			Debug.LogError("SVGuitarPickManager.SpawnCustomPick: no pick prefab");
			return null;
		}
		GameObject pickObject = NGUITools.AddChild(GetPanel().gameObject, pickPrefab);
		pickObject.name = pickPrefab.name;
		SVGuitarPick pick = pickObject.GetComponent<SVGuitarPick>();
		if (pick == null)
		{
			Debug.LogError("SVGuitarPickManager.SpawnCustomPick: " + pickPrefab.name + " is not a pick");
			Destroy(pickObject);
			return null;
		}
		SVUIFollowTarget follow = pickObject.GetComponent<SVUIFollowTarget>();
		if (follow == null)
		{
			follow = pickObject.AddComponent<SVUIFollowTarget>();
		}
		follow.Target = target;
		follow.WorldOffset = new Vector3(0f, height, 0f);
		follow.ForceUpdate();
		if (!string.IsNullOrEmpty(iconName))
		{
			pick.SetItemIcon(iconName);
		}
		pickObject.SetActive(active);
		if (OnPickAdded != null)
		{
			OnPickAdded(pick, target != null ? target.gameObject : null);
		}
		return pick;
	}

	/// <summary>
	/// Where a pick sits over the target, in the target's space: the top middle of its box
	/// collider, or STANDARD_PICK_HEIGHT up without one.
	/// </summary>
	public static Vector3 GetPickOffset(Transform target)
	{
		BoxCollider box = target != null ? target.GetComponent<BoxCollider>() : null;
		if (box == null)
		{
			return new Vector3(0f, STANDARD_PICK_HEIGHT, 0f);
		}
		return new Vector3(box.center.x, box.center.y + box.size.y * 0.5f, box.center.z);
	}
}
