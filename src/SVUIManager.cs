using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the UI: the UI root (a UIRoot under this object unless one is set, with the HUD camera
/// under it); every HUD and dialog is made under the root. Dialogs are opened from prefabs or by
/// the id of a ProtoUIManagerData entry (whose prefabName is loaded through SVAssetManager), each
/// inside a container panel of its own (the dialog's dialogContainer), and removed with that
/// container when they have closed. Queued dialogs wait until no dialog is open other than overlay
/// dialogs and dialogs already closing, and then open one at a time in the order they were
/// queued. One HUD is shown at a time; every HUD prefab is made once and kept, hidden while
/// another is shown.
/// </summary>
public class SVUIManager : MonoBehaviour
{
	/// <summary>
	/// Layer of the UI objects, which the HUD camera alone draws and hits: the one the code names "2D_UI"
	/// (BouncyArrow and SEArrowDragEffect tell UI targets by it, UI3DModel puts its models on it).
	/// </summary>
	public static readonly int UI_LAYER = LayerMask.NameToLayer("2D_UI");

	private const float UI_ROOT_HEIGHT = 10000f;

	private static SVUIManager _instance;

	public UIRoot Root;
	public Camera HudCamera;

	/// <summary>
	/// Atlases GetAtlasForSpriteName searches, in order.
	/// </summary>
	public List<UIAtlas> atlases = new List<UIAtlas>();

	/// <summary>
	/// Resources paths of atlas prefabs loaded on Awake in addition to the atlases above.
	/// </summary>
	public string[] atlasResourcePaths = new string[0];

	public UITransitionStyle DialogOpenTransition = UITransitionStyle.Zoom;
	public UIScreenAnchor DialogOpenStartScreenAnchor = UIScreenAnchor.None;
	public UIScreenAnchor DialogOpenEndScreenAnchor = UIScreenAnchor.None;
	public EaseType DialogOpenEase = EaseType.EaseOutBack;
	public float DialogOpenDuration = 0.3f;

	public UITransitionStyle DialogCloseTransition = UITransitionStyle.Zoom;
	public UIScreenAnchor DialogCloseEndScreenAnchor = UIScreenAnchor.None;
	public EaseType DialogCloseEase = EaseType.Linear;
	public float DialogCloseDuration = 0.2f;

	private class QueuedDialog
	{
		public SVDialog prefab;
		public string protoId;
		public Action<GameObject> onOpened;
	}

	private readonly List<SVDialog> _openDialogs = new List<SVDialog>();
	private readonly Dictionary<SVDialog, string> _dialogProtoIds = new Dictionary<SVDialog, string>();
	private readonly List<QueuedDialog> _queue = new List<QueuedDialog>();
	private readonly Dictionary<GameObject, SVHud> _loadedHuds = new Dictionary<GameObject, SVHud>();
	private GameObject _currentHudPrefab;

	public static SVUIManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<SVUIManager>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// The HUD shown now, or null.
	/// </summary>
	public SVHud CurrentHud { get; private set; }

	/// <summary>
	/// The whole screen in UI units (x wide, y high, z 0).
	/// </summary>
	public Vector3 FullScreenDimensions
	{
		get
		{
			float height = Root != null ? Root.manualHeight : Screen.height;
			float width = Screen.height > 0 ? height * Screen.width / Screen.height : height;
			return new Vector3(width, height, 0f);
		}
	}

	/// <summary>
	/// The middle of the screen in pixels.
	/// </summary>
	public Vector3 ScreenCenter
	{
		get { return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f); }
	}

	private void Awake()
	{
		if (_instance == null || _instance == this)
		{
			_instance = this;
		}
		if (Root == null)
		{
			Root = GetComponentInChildren<UIRoot>();
		}
		if (Root == null)
		{
			// The UI sits high above the city, out of the way of rays cast into the world.
			GameObject rootObject = new GameObject("UIRoot");
			rootObject.transform.parent = transform;
			rootObject.transform.localPosition = new Vector3(0f, UI_ROOT_HEIGHT, 0f);
			Root = rootObject.AddComponent<UIRoot>();
			// manualHeight UI units fill the camera's view, which is two world units high.
			float scale = 2f / Root.manualHeight;
			rootObject.transform.localScale = new Vector3(scale, scale, scale);
		}
		Root.gameObject.layer = UI_LAYER;
		if (HudCamera == null)
		{
			HudCamera = Root.GetComponentInChildren<Camera>();
		}
		if (HudCamera == null)
		{
			GameObject cameraObject = NGUITools.AddChild(Root.gameObject);
			cameraObject.name = "HudCamera";
			HudCamera = cameraObject.AddComponent<Camera>();
			HudCamera.orthographic = true;
			HudCamera.orthographicSize = 1f;
			HudCamera.nearClipPlane = -10f;
			HudCamera.farClipPlane = 10f;
			HudCamera.depth = 1f;
			HudCamera.cullingMask = 1 << UI_LAYER;
		}
		if (HudCamera.GetComponent<UICamera>() == null)
		{
			UICamera uiCamera = HudCamera.gameObject.AddComponent<UICamera>();
			uiCamera.eventReceiverMask = 1 << UI_LAYER;
		}
		foreach (string path in atlasResourcePaths)
		{
			GameObject atlasObject = SVAssetManager.Load<GameObject>(path);
			UIAtlas atlas = atlasObject != null ? atlasObject.GetComponent<UIAtlas>() : null;
			if (atlas == null)
			{
				Debug.LogError("SVUIManager: no atlas at " + path);
			}
			else if (!atlases.Contains(atlas))
			{
				atlases.Add(atlas);
			}
		}
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	private void Update()
	{
		// Dialogs destroyed from outside (or by a scene change) leave the list here.
		for (int i = _openDialogs.Count - 1; i >= 0; i--)
		{
			if (_openDialogs[i] == null)
			{
				_dialogProtoIds.Remove(_openDialogs[i]);
				_openDialogs.RemoveAt(i);
			}
		}
		ProcessQueue();
	}

	/// <summary>
	/// The first atlas that has a sprite of that name, or null.
	/// </summary>
	public UIAtlas GetAtlasForSpriteName(string spriteName)
	{
		if (string.IsNullOrEmpty(spriteName))
		{
			return null;
		}
		foreach (UIAtlas atlas in atlases)
		{
			if (atlas != null && atlas.GetSprite(spriteName) != null)
			{
				return atlas;
			}
		}
		return null;
	}

	/// <summary>
	/// The world position of the middle of a screen edge (the centre for None and Auto) as the HUD
	/// camera sees it, plus offset (world units).
	/// </summary>
	public Vector3 GetWorldPositionForScreenAnchor(UIScreenAnchor anchor, Vector3 offset)
	{
		Vector3 viewport = new Vector3(0.5f, 0.5f, 0f);
		switch (anchor)
		{
			case UIScreenAnchor.Top:
				viewport.y = 1f;
				break;
			case UIScreenAnchor.Bottom:
				viewport.y = 0f;
				break;
			case UIScreenAnchor.Left:
				viewport.x = 0f;
				break;
			case UIScreenAnchor.Right:
				viewport.x = 1f;
				break;
		}
		Vector3 world = HudCamera != null ? HudCamera.ViewportToWorldPoint(viewport) : transform.position;
		return world + offset;
	}

	/// <summary>
	/// Makes a copy of the prefab under the UI root; null (logged) without a prefab.
	/// </summary>
	public GameObject CreateUIElement(GameObject prefab)
	{
		if (prefab == null)
		{
			Debug.LogError("SVUIManager.CreateUIElement: no prefab");
			return null;
		}
		GameObject element = NGUITools.AddChild(Root.gameObject, prefab);
		SetLayerRecursively(element.transform);
		return element;
	}

	/// <summary>
	/// As CreateUIElement, returning the copy's T component.
	/// </summary>
	public T CreateUIElement<T>(GameObject prefab) where T : Component
	{
		GameObject element = CreateUIElement(prefab);
		return element != null ? element.GetComponent<T>() : null;
	}

	/// <summary>
	/// Sends amount of a resource flying from the path's start to the resource's display on the
	/// current HUD (the top middle of the screen when it has none), after delay seconds and
	/// uiOffset (viewport heights) higher. With showFlyoffText a "+amount" text rises where it
	/// starts.
	/// </summary>
	public SVDoober CreateDooberForResource(string resourceName, int amount, SVDooberPath path, float delay, float uiOffset, DooberManager.DooberParams parameters, bool showFlyoffText)
	{
		if (HudCamera == null || path == null)
		{
			return null;
		}
		Vector3 viewport = path.GetViewportStart();
		viewport.y += uiOffset;
		Vector3 start = HudCamera.ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, 0f));
		Vector3 end = HudCamera.ViewportToWorldPoint(new Vector3(0.5f, 1f, 0f));
		SVHudResourceDisplay display = CurrentHud != null ? CurrentHud.GetHudDisplayForResourceName(resourceName) : null;
		if (display != null)
		{
			end = display.DooberAnchor != null ? display.DooberAnchor.transform.position : display.transform.position;
		}
		GameObject dooberObject = NGUITools.AddChild(Root.gameObject);
		dooberObject.name = "Doober_" + resourceName;
		dooberObject.layer = UI_LAYER;
		SVDoober doober = dooberObject.AddComponent<SVDoober>();
		doober.Fly(resourceName, amount, start, end, delay, parameters ?? new DooberManager.DooberParams());
		if (showFlyoffText && SVFlyOffTextManager.Instance != null)
		{
			SVFlyOffTextManager.Instance.SpawnText("+" + amount, start, 1f, Color.white, true, true, false, delay);
		}
		return doober;
	}

	/// <summary>
	/// Shows the HUD made from hudPrefab, making it on first use, and hides the one shown before.
	/// A null prefab hides the HUD.
	/// </summary>
	public void SwitchHUD(GameObject hudPrefab)
	{
		if (hudPrefab == _currentHudPrefab && (hudPrefab == null || CurrentHud != null))
		{
			return;
		}
		if (CurrentHud != null)
		{
			CurrentHud.gameObject.SetActive(false);
		}
		CurrentHud = null;
		_currentHudPrefab = hudPrefab;
		if (hudPrefab == null)
		{
			return;
		}
		SVHud hud;
		if (!_loadedHuds.TryGetValue(hudPrefab, out hud) || hud == null)
		{
			GameObject hudObject = CreateUIElement(hudPrefab);
			hud = hudObject.GetComponent<SVHud>();
			if (hud == null)
			{
				hud = hudObject.AddComponent<SVHud>();
			}
			_loadedHuds[hudPrefab] = hud;
		}
		hud.gameObject.SetActive(true);
		CurrentHud = hud;
	}

	/// <summary>
	/// The HUD made from that game state's HUD prefab, shown or not; null when it has not been
	/// shown yet or the state has none.
	/// </summary>
	public SVHud GetLoadedHUDForState<T>(T state) where T : SVGameState
	{
		SVHud hud;
		if (state == null || state.hudPrefab == null || !_loadedHuds.TryGetValue(state.hudPrefab, out hud))
		{
			return null;
		}
		return hud;
	}

	/// <summary>
	/// The dialog open under that id (its dialogIdentifier, or the proto id it was opened by), or
	/// null. A closing dialog still counts until it is removed.
	/// </summary>
	public SVDialog GetOpenDialog(string dialogId)
	{
		foreach (SVDialog dialog in _openDialogs)
		{
			if (dialog != null && MatchesId(dialog, dialogId))
			{
				return dialog;
			}
		}
		return null;
	}

	public bool IsDialogOpen(string dialogId)
	{
		return GetOpenDialog(dialogId) != null;
	}

	public bool AnyOpenDialogs()
	{
		foreach (SVDialog dialog in _openDialogs)
		{
			if (dialog != null)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The open dialogs, oldest first (a copy).
	/// </summary>
	public IEnumerable<SVDialog> GetOpenDialogs()
	{
		List<SVDialog> dialogs = new List<SVDialog>();
		foreach (SVDialog dialog in _openDialogs)
		{
			if (dialog != null)
			{
				dialogs.Add(dialog);
			}
		}
		return dialogs;
	}

	/// <summary>
	/// Opens a copy of the dialog prefab now; returns the copy's GameObject, or null (logged)
	/// without a prefab.
	/// </summary>
	public GameObject OpenDialog(SVDialog dialogPrefab)
	{
		return OpenDialogInstance(dialogPrefab, null);
	}

	/// <summary>
	/// Opens the dialog that the ProtoUIManagerData entry of that id names, now.
	/// </summary>
	public GameObject OpenDialogByProtoId(string protoId)
	{
		SVDialog prefab = LoadDialogPrefab(protoId);
		return prefab != null ? OpenDialogInstance(prefab, protoId) : null;
	}

	public T OpenDialogByProtoIdAndGetComponent<T>(string protoId) where T : Component
	{
		GameObject dialog = OpenDialogByProtoId(protoId);
		return dialog != null ? dialog.GetComponent<T>() : null;
	}

	/// <summary>
	/// Opens the dialog when no other dialog (overlays and closing ones aside) is open and the ones
	/// queued before it have opened; onOpened gets its GameObject then.
	/// </summary>
	public void QueueDialog(SVDialog dialogPrefab, Action<GameObject> onOpened)
	{
		if (dialogPrefab == null)
		{
			Debug.LogError("SVUIManager.QueueDialog: no dialog prefab");
			return;
		}
		QueuedDialog entry = new QueuedDialog();
		entry.prefab = dialogPrefab;
		entry.onOpened = onOpened;
		_queue.Add(entry);
		ProcessQueue();
	}

	/// <summary>
	/// Queues the dialog of the ProtoUIManagerData entry of that id (see QueueDialog).
	/// </summary>
	public void QueueDialogByProtoId(string protoId, Action<GameObject> onOpened = null)
	{
		SVDialog prefab = LoadDialogPrefab(protoId);
		if (prefab == null)
		{
			return;
		}
		QueuedDialog entry = new QueuedDialog();
		entry.prefab = prefab;
		entry.protoId = protoId;
		entry.onOpened = onOpened;
		_queue.Add(entry);
		ProcessQueue();
	}

	/// <summary>
	/// Queues the dialog, or opens it at once when isQueued is false; onOpened gets it either way.
	/// </summary>
	public void QueueOrOpenDialogByProtoId(string protoId, bool isQueued, Action<GameObject> onOpened)
	{
		if (isQueued)
		{
			QueueDialogByProtoId(protoId, onOpened);
			return;
		}
		GameObject dialog = OpenDialogByProtoId(protoId);
		if (dialog != null && onOpened != null)
		{
			onOpened(dialog);
		}
	}

	/// <summary>
	/// When that dialog is already open (and not closing), hands it to onOpened to update;
	/// otherwise queues it.
	/// </summary>
	public void QueueOrUpdateDialogByProtoId(string protoId, Action<GameObject> onOpened)
	{
		SVDialog open = GetOpenDialog(protoId);
		if (open != null && !open.IsClosing)
		{
			if (onOpened != null)
			{
				onOpened(open.gameObject);
			}
			return;
		}
		QueueDialogByProtoId(protoId, onOpened);
	}

	/// <summary>
	/// Called when a dialog has finished closing: forgets it, destroys it with its container and
	/// opens the next queued dialog if nothing blocks it.
	/// </summary>
	public void RemoveDialog(SVDialog dialog, bool isCancel)
	{
		if (dialog == null)
		{
			return;
		}
		bool wasOpen = _openDialogs.Remove(dialog);
		string protoId;
		_dialogProtoIds.TryGetValue(dialog, out protoId);
		_dialogProtoIds.Remove(dialog);
		if (wasOpen)
		{
			SVEngineNotifications.RaiseUICloseDialog(protoId ?? dialog.dialogIdentifier);
			// CloseDelegate hears every close; CancelDelegate only a cancel (a tap outside).
			if (isCancel && dialog.CancelDelegate != null)
			{
				dialog.CancelDelegate();
			}
			if (dialog.CloseDelegate != null)
			{
				dialog.CloseDelegate();
			}
		}
		GameObject container = dialog.dialogContainer;
		if (container != null && container != Root.gameObject)
		{
			Destroy(container);
		}
		else
		{
			Destroy(dialog.gameObject);
		}
		ProcessQueue();
	}

	/// <summary>
	/// Closes every open dialog at once and drops the queue.
	/// </summary>
	public void ForceCloseAllDialogs()
	{
		_queue.Clear();
		foreach (SVDialog dialog in new List<SVDialog>(_openDialogs))
		{
			if (dialog != null)
			{
				dialog.CloseDialog(true, true);
			}
		}
	}

	private void ProcessQueue()
	{
		while (_queue.Count > 0 && !AnyBlockingDialog())
		{
			QueuedDialog next = _queue[0];
			_queue.RemoveAt(0);
			GameObject dialog = OpenDialogInstance(next.prefab, next.protoId);
			if (dialog != null && next.onOpened != null)
			{
				next.onOpened(dialog);
			}
		}
	}

	private bool AnyBlockingDialog()
	{
		foreach (SVDialog dialog in _openDialogs)
		{
			if (dialog != null && !dialog.overlayDialog && !dialog.IsClosing)
			{
				return true;
			}
		}
		return false;
	}

	private SVDialog LoadDialogPrefab(string protoId)
	{
		ProtoUIManagerData entry = SVProtoDatabase.GetDataByTypeAndId<ProtoUIManagerData>(protoId);
		if (entry == null || string.IsNullOrEmpty(entry.prefabName))
		{
			Debug.LogError("SVUIManager: no UI entry with a prefab for " + protoId);
			return null;
		}
		GameObject prefab = SVAssetManager.Load<GameObject>(entry.prefabName);
		if (prefab == null)
		{
			Debug.LogError("SVUIManager: could not load the prefab " + entry.prefabName + " for " + protoId);
			return null;
		}
		SVDialog dialog = prefab.GetComponent<SVDialog>();
		if (dialog == null)
		{
			Debug.LogError("SVUIManager: the prefab " + entry.prefabName + " for " + protoId + " has no SVDialog");
		}
		return dialog;
	}

	private GameObject OpenDialogInstance(SVDialog dialogPrefab, string protoId)
	{
		if (dialogPrefab == null)
		{
			Debug.LogError("SVUIManager.OpenDialog: no dialog prefab");
			return null;
		}
		// Each dialog sits in a panel of its own, drawn above the HUD by the dialog's panel depth and above the
		// dialogs already open.
		GameObject container = NGUITools.AddChild(Root.gameObject);
		container.name = dialogPrefab.name + "Container";
		UIPanel panel = container.AddComponent<UIPanel>();
		panel.depth = dialogPrefab.dialogPanelDepth + _openDialogs.Count;
		foreach (SVDialog open in _openDialogs)
		{
			UIPanel below = open != null && open.dialogContainer != null ? open.dialogContainer.GetComponent<UIPanel>() : null;
			if (below != null)
			{
				panel.depth = Mathf.Max(panel.depth, below.depth + 1);
			}
		}

		GameObject instance = NGUITools.AddChild(container, dialogPrefab.gameObject);
		instance.name = dialogPrefab.name;
		SetLayerRecursively(container.transform);
		SVDialog dialog = instance.GetComponent<SVDialog>();
		dialog.dialogContainer = container;
		_openDialogs.Add(dialog);
		if (!string.IsNullOrEmpty(protoId))
		{
			_dialogProtoIds[dialog] = protoId;
		}
		if (!dialog.IgnoreOpen)
		{
			dialog.OpenDialog();
		}
		SVEngineNotifications.RaiseUIOpenDialog(protoId ?? dialog.dialogIdentifier);
		return instance;
	}

	private bool MatchesId(SVDialog dialog, string dialogId)
	{
		if (dialog.dialogIdentifier == dialogId)
		{
			return true;
		}
		string protoId;
		return _dialogProtoIds.TryGetValue(dialog, out protoId) && protoId == dialogId;
	}

	private static void SetLayerRecursively(Transform t)
	{
		t.gameObject.layer = UI_LAYER;
		for (int i = 0; i < t.childCount; i++)
		{
			SetLayerRecursively(t.GetChild(i));
		}
	}
}
