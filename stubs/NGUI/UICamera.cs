// Stand-in for NGUI's UICamera (NGUI UI library stand-in): put on the camera that draws the UI, it turns touches
// into UI events. ProcessTouch takes one finger's screen position and phase, raycasts the UI cameras' colliders
// (the hit with the highest widget depth wins, the nearest on a tie; hits clipped away by a panel do not count)
// and sends the object under the finger "OnPress"(true/false), "OnDrag"(delta) once the finger has moved more than
// the drag threshold, "OnClick" when it is lifted over the object it pressed without having dragged, and
// "OnSelect"(true/false) as the pressed object becomes or stops being the selected one. A touch that hits no UI
// goes to fallThrough. The first UI camera feeds each frame's touches from Input through ProcessTouch, before
// FingerGestures recognizes its gestures from them; in the frame of a click, Raycast at the click's point still finds
// the clicked object, so that touch's gestures count as on the UI.
using System.Collections.Generic;
using UnityEngine;

// UI events come before the gestures FingerGestures recognizes from the same touches (the game's script order).
[DefaultExecutionOrder(-100)]
[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
	/// <summary>
	/// One finger's state while it is down.
	/// </summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 lastPos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public GameObject current;
		public GameObject pressed;
		public bool dragStarted;
	}

	/// <summary>
	/// Layers whose colliders take events (together with the camera's culling mask).
	/// </summary>
	public LayerMask eventReceiverMask = -1;

	/// <summary>
	/// How far, in pixels, a finger must move before its movement counts as a drag (and no click follows).
	/// </summary>
	public float touchDragThreshold = 40f;

	/// <summary>
	/// The UI cameras that are enabled, highest camera depth first.
	/// </summary>
	public static List<UICamera> list = new List<UICamera>();

	/// <summary>
	/// Gets the events of touches that hit no UI.
	/// </summary>
	public static GameObject fallThrough;

	public static UICamera current;
	public static Camera currentCamera;

	/// <summary>
	/// The touch whose event is being delivered; null between events.
	/// </summary>
	public static MouseOrTouch currentTouch;
	public static int currentTouchID = -1;

	/// <summary>
	/// Screen position of the last event.
	/// </summary>
	public static Vector2 lastEventPosition = Vector2.zero;

	/// <summary>
	/// World position the last raycast hit.
	/// </summary>
	public static Vector3 lastWorldPosition = Vector3.zero;

	/// <summary>
	/// The object the last raycast found.
	/// </summary>
	public static GameObject hoveredObject;

	private static GameObject mSelected;
	// The object the last click hit, where and in which frame (see Raycast).
	private static GameObject mClicked;
	private static Vector2 mClickPos;
	private static int mClickFrame = -1;
	private static readonly Dictionary<int, MouseOrTouch> mTouches = new Dictionary<int, MouseOrTouch>();

	private Camera mCam;

	public Camera cachedCamera
	{
		get
		{
			if (mCam == null)
			{
				mCam = GetComponent<Camera>();
			}
			return mCam;
		}
	}

	/// <summary>
	/// The camera of the first UI camera.
	/// </summary>
	public static Camera mainCamera
	{
		get { return list.Count > 0 ? list[0].cachedCamera : null; }
	}

	/// <summary>
	/// The object that was pressed last; changing it tells the old one OnSelect(false) and the new one
	/// OnSelect(true).
	/// </summary>
	public static GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected != value)
			{
				GameObject old = mSelected;
				mSelected = value;
				Notify(old, "OnSelect", false);
				Notify(value, "OnSelect", true);
			}
		}
	}

	private void OnEnable()
	{
		if (!list.Contains(this))
		{
			list.Add(this);
		}
		list.Sort((a, b) => b.cachedCamera.depth.CompareTo(a.cachedCamera.depth));
	}

	private void OnDisable()
	{
		list.Remove(this);
	}

	/// <summary>
	/// The first UI camera feeds this frame's touches (Input) through ProcessTouch.
	/// </summary>
	private void Update()
	{
		if (list.Count == 0 || list[0] != this)
		{
			return;
		}
		int count = Input.touchCount;
		for (int i = 0; i < count; ++i)
		{
			Touch t = Input.GetTouch(i);
			bool pressed = t.phase == TouchPhase.Began;
			bool unpressed = t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
			ProcessTouch(t.fingerId, t.position, pressed, unpressed);
		}
	}

	/// <summary>
	/// Sends funcName (with obj) to every script on go, if go is active.
	/// </summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy)
		{
			go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Finds the UI object under the screen point: sets hoveredObject (null when none), and, on a hit, current,
	/// currentCamera and lastWorldPosition. True when something was hit.
	/// </summary>
	public static bool Raycast(Vector3 inPos)
	{
		// A touch that clicked stays on what it clicked for the rest of that frame, even when the click hid or
		// disabled it: the same touch's gestures, recognized after the UI's events, are on the UI.
		if (mClickFrame == Time.frameCount && mClickPos == (Vector2)inPos && mClicked != null)
		{
			hoveredObject = mClicked;
			return true;
		}
		for (int i = 0; i < list.Count; ++i)
		{
			UICamera uiCam = list[i];
			Camera cam = uiCam.cachedCamera;
			if (cam == null || !uiCam.enabled || !uiCam.gameObject.activeInHierarchy)
			{
				continue;
			}
			Ray ray = cam.ScreenPointToRay(inPos);
			int mask = cam.cullingMask & (int)uiCam.eventReceiverMask;
			float dist = cam.farClipPlane - cam.nearClipPlane;
			if (dist <= 0f)
			{
				dist = float.MaxValue;
			}
			RaycastHit[] hits = Physics.RaycastAll(ray, dist, mask);

			bool found = false;
			RaycastHit best = new RaycastHit();
			int bestDepth = int.MinValue;
			foreach (RaycastHit hit in hits)
			{
				GameObject go = hit.collider.gameObject;
				UIPanel panel = NGUITools.FindInParents<UIPanel>(go);
				if (panel != null && !panel.IsVisible(hit.point))
				{
					continue;
				}
				int depth = CalculateRaycastDepth(go);
				// Hits come nearest first, so a later hit wins only with a strictly higher depth.
				if (!found || depth > bestDepth)
				{
					found = true;
					best = hit;
					bestDepth = depth;
				}
			}
			if (found)
			{
				hoveredObject = best.collider.gameObject;
				lastWorldPosition = best.point;
				current = uiCam;
				currentCamera = cam;
				return true;
			}
		}
		hoveredObject = null;
		return false;
	}

	/// <summary>
	/// The depth a hit on go counts with: the highest depth of the panels it is in first (a dialog's panel over the one
	/// below it, so a modal dialog's full-screen collider takes the taps meant for the dialog under it), then the
	/// highest depth of the widgets on it, or below it when it has none.
	/// </summary>
	private static int CalculateRaycastDepth(GameObject go)
	{
		int panelDepth = 0;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			UIPanel panel = t.GetComponent<UIPanel>();
			if (panel != null)
			{
				panelDepth = Mathf.Max(panelDepth, panel.depth * 1000);
			}
		}
		UIWidget[] widgets = go.GetComponents<UIWidget>();
		if (widgets.Length == 0)
		{
			widgets = go.GetComponentsInChildren<UIWidget>();
		}
		int depth = int.MinValue;
		foreach (UIWidget w in widgets)
		{
			if (w.enabled)
			{
				depth = Mathf.Max(depth, w.depth);
			}
		}
		return panelDepth + (depth == int.MinValue ? 0 : depth);
	}

	/// <summary>
	/// One step of a finger: it went down at position (pressed), moved there, or was lifted there (unpressed).
	/// Delivers the UI events that step causes.
	/// </summary>
	public static void ProcessTouch(int fingerId, Vector2 position, bool pressed, bool unpressed)
	{
		MouseOrTouch touch;
		if (!mTouches.TryGetValue(fingerId, out touch))
		{
			touch = new MouseOrTouch();
			touch.pos = position;
			mTouches[fingerId] = touch;
		}
		if (pressed)
		{
			touch.pos = position;
			touch.totalDelta = Vector2.zero;
			touch.dragStarted = false;
		}
		touch.lastPos = touch.pos;
		touch.delta = position - touch.pos;
		touch.pos = position;

		lastEventPosition = position;
		touch.current = Raycast(position) ? hoveredObject : fallThrough;
		float threshold = current != null ? current.touchDragThreshold : 40f;

		currentTouch = touch;
		currentTouchID = fingerId;

		if (pressed)
		{
			touch.pressed = touch.current;
			Notify(touch.pressed, "OnPress", true);
			selectedObject = touch.pressed;
		}
		else if (touch.pressed != null && touch.delta.sqrMagnitude > 0f)
		{
			touch.totalDelta += touch.delta;
			if (!touch.dragStarted && touch.totalDelta.magnitude > threshold)
			{
				touch.dragStarted = true;
			}
			if (touch.dragStarted)
			{
				Notify(touch.pressed, "OnDrag", touch.delta);
			}
		}

		if (unpressed)
		{
			GameObject wasPressed = touch.pressed;
			touch.pressed = null;
			if (wasPressed != null)
			{
				Notify(wasPressed, "OnPress", false);
				if (!touch.dragStarted && wasPressed == touch.current)
				{
					mClicked = wasPressed;
					mClickPos = position;
					mClickFrame = Time.frameCount;
					Notify(wasPressed, "OnClick", null);
				}
			}
			mTouches.Remove(fingerId);
		}

		currentTouch = null;
		currentTouchID = -1;
	}
}
