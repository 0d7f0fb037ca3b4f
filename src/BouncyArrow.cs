/*
 * Shows one bouncing arrow over a target, which is either a UI element or a point in the world.
 * The static entry points forward to the single instance registered in Awake, and they do nothing
 * while no instance exists. A world target is replaced by a newly created tracker object that
 * SVUIFollowTarget follows. A UI target is placed again in every LateUpdate from its collider
 * bounds, widget pivot and the arrow direction. Each attach starts with Reset, which destroys the
 * previous non-UI target, restarts the animation, clears the text and raises ArrowReset.
 */
using System;
using UnityEngine;

public class BouncyArrow : MonoBehaviour
{
	public enum ArrowDirection
	{
		Down,
		Up,
		Left,
		Right,
	}

	public delegate void ArrowDetachedHandler();
	/// <summary>
	/// Raised at the end of every Reset, so it fires on each attach as well as on removal.
	/// </summary>
	public static event ArrowDetachedHandler ArrowReset;

	/// <summary>
	/// Local z given to the arrow in every LateUpdate while it follows a UI target.
	/// </summary>
	protected const int kZDepth = -1500;

	/// <summary>
	/// Set by the first instance to wake and cleared in OnDestroy; Current reads it without a null
	/// check.
	/// </summary>
	protected static BouncyArrow _instance;
	protected ArrowDirection _dir = ArrowDirection.Down;
	/// <summary>
	/// Holds only the y part of an offset; LateUpdate scales it by lossyScale.x for UI targets.
	/// </summary>
	protected float _uiOffset;
	/// <summary>
	/// Filled lazily by getColliderOffset and cleared by Reset.
	/// </summary>
	protected UIWidget _targetWidget;
	protected Collider _targetCollider;

	[SerializeField]
	protected UIPanel _arrowPanel;
	[SerializeField]
	protected UIWidget _arrowContainer;
	[SerializeField]
	protected UILabel _textLabel;
	[SerializeField]
	protected Animation _arrowAnimation;

	public GameObject Target
	{
		get;
		protected set;
	}

	public static GameObject Current
	{
		get
		{
			return _instance.gameObject;
		}
	}

	public static BouncyArrow CurrentArrow
	{
		get
		{
			return _instance;
		}
	}

	public UIWidget ArrowContainer
	{
		get
		{
			return _arrowContainer;
		}
	}

	public Animation Animation
	{
		get
		{
			return _arrowAnimation;
		}
	}

	/// <summary>
	/// Attaches the arrow.
	/// </summary>
	/// <param name="obj">Object.</param>
	/// <param name="dir">Dir.</param>
	/// <param name="uiOffset">UI offset.</param>
	public static void AttachArrow(GameObject obj, ArrowDirection dir = ArrowDirection.Down, float uiOffset = 0.0f)
	{
		if (_instance)
		{
			_instance.Attach(obj, dir, uiOffset);
		}
	}

	/// <summary>
	/// This overload keeps the full Vector3 offset for world targets, but Attach passes only its y
	/// to UI targets.
	/// </summary>
	public static void AttachArrow(GameObject obj, ArrowDirection dir, Vector3 uiOffset)
	{
		if (_instance)
		{
			_instance.Attach(obj, dir, uiOffset);
		}
	}

	/// <summary>
	/// Attaches the arrow to UI.
	/// </summary>
	/// <param name="uiElementName">Ui element name.</param>
	/// <param name="dir">Dir.</param>
	/// <param name="uiOffset">UI offset.</param>
	public static void AttachArrowToUI(string uiElementName, ArrowDirection dir = ArrowDirection.Down, float uiOffset = 0.0f)
	{
		// Finds the element by name through HUD; if that returns null, Attach ignores the call.
		BouncyArrow.AttachArrow(HUD.getHUDElementByName(uiElementName), dir, uiOffset);
	}

	/// <summary>
	/// Attaches the arrow to world position.
	/// </summary>
	/// <param name="pos">Position in the world to bounce the arrow above.</param>
	/// <param name="dir">Direction the arrow is pointing</param>
	/// <param name="uiOffset">Only the Y axis is used to offset the arrow above the position given in pos</param>
	public static void AttachArrowToWorld(Vector3 pos, ArrowDirection dir = ArrowDirection.Down, float uiOffset = 0.0f)
	{
		if (_instance)
		{
			_instance.AttachToWorld(pos, null, dir, uiOffset);
		}
	}

	public static void RemoveArrow()
	{
		if (_instance)
		{
			_instance.Remove();
		}
	}

	void Awake()
	{
		// Later instances log an error, leave _instance unchanged and are not deactivated.
		if(_instance == null)
		{
			_arrowPanel.alpha = 0;
			gameObject.SetActive(false);

			// Sets up the Follow Target for Arrows.
			SVUIFollowTarget follower = gameObject.AddComponent<SVUIFollowTarget>();
			// The follower starts disabled so that only world attachment turns it on; Reset
			// expects this component to exist.
			follower.enabled = false;
			
			_instance = this;
		}
		else
		{
			Debug.LogError("Only one instance of BouncyArrow allowed.");
		}
	}

	void OnDestroy()
	{
		_instance = null;
	}

	/// <summary>
	/// Attach the specified obj, dir and uiOffset.
	/// </summary>
	/// <param name="obj">Object.</param>
	/// <param name="dir">Direction.</param>
	/// <param name="uiOffset">Ui offset.</param>
	public void Attach(GameObject obj, ArrowDirection dir, Vector3 uiOffset)
	{
		if (obj != null)
		{
			// UI-layer objects are tracked directly; any other object is copied into a tracker at
			// its current position, so later movement of the object is not followed.
			if (isOnUILayer(obj) == true)
			{
				AttachToUI(obj, obj.GetComponent<Collider>(), dir, uiOffset.y);
			}
			else
			{
				AttachToWorld(obj.transform.position, obj.GetComponents<Collider>(), dir, uiOffset);
			}

			this.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Attach the specified obj, dir and uiOffset.
	/// </summary>
	/// <param name="obj">Object.</param>
	/// <param name="dir">Direction.</param>
	/// <param name="uiOffset">Ui offset.</param>
	public void Attach(GameObject obj, ArrowDirection dir = ArrowDirection.Down, float uiOffset = 0.0f)
	{
		if(obj != null)
		{
			if (isOnUILayer(obj) == true)
			{
				AttachToUI(obj, obj.GetComponent<Collider>(), dir, uiOffset);
			}
			else
			{
				AttachToWorld(obj.transform.position, obj.GetComponents<Collider>(), dir, uiOffset);
			}
			
			this.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Attaches the arrow to world position.
	/// </summary>
	/// <param name="pos">Position.</param>
	/// <param name="colliders">Colliders.</param>
	/// <param name="dir">Dir.</param>
	/// <param name="uiOffset">UI offset.</param>
	public void AttachToWorld(Vector3 pos, Collider[] colliders=null, ArrowDirection dir = ArrowDirection.Down, float uiOffset = 0.0f)
	{
		AttachToWorld(pos, colliders, dir, new Vector3(0.0f, uiOffset, 0.0f));
	}

	public void AttachToWorld(Vector3 pos, Collider[] colliders, ArrowDirection dir, Vector3 uiOffset)
	{
		// The tracker becomes Target, so the next Reset destroys it unless it is on the UI layer.
		GameObject worldTrackerGO = SVEntitiesManager.CreateGameObject(pos);
		if (colliders != null)
		{
			BoxCollider boxCollider;
			foreach (Collider collider in colliders)
			{
				// Each collider is cast to BoxCollider, so a collider of another type throws
				// InvalidCastException.
				boxCollider = (BoxCollider)collider;
				BoxCollider newCollider = SVPhysicsHelper.AddCollider<BoxCollider>(worldTrackerGO, true);
				newCollider.size = boxCollider.size;
				newCollider.center = boxCollider.center;
			}
		}
		AttachToWorld(worldTrackerGO, dir, uiOffset);
	}

	public void AttachToWorld(GameObject target, ArrowDirection dir = ArrowDirection.Down, float uiOffset = 0.0f)
	{
		AttachToWorld(target, dir, new Vector3(0.0f, uiOffset, 0.0f));
	}

	public void AttachToWorld(GameObject target, ArrowDirection dir, Vector3 uiOffset)
	{
		// Reset runs before Target is replaced, so it disposes of the previous target and not the
		// new one.
		Reset();

		Target = target;
		_dir = dir;
		_uiOffset = uiOffset.y;

		SVUIFollowTarget follower = gameObject.GetComponent<SVUIFollowTarget>();
		follower.enabled = true;
		follower.Target = Target.transform;
		// The final world offset is the pick offset for this transform plus the whole uiOffset
		// vector.
		follower.WorldOffset = SVGuitarPickManager.GetPickOffset(follower.Target) + uiOffset;
		follower.UIOffset = Vector3.zero;
		follower.ScaleOnZoom = false;

		// Rotation is set only here because LateUpdate rotates the arrow only for UI targets.
		this.transform.eulerAngles = getRotation();

		gameObject.SetActive(true);
	}

	public void AttachToUI(GameObject uiElement, Collider collider=null, ArrowDirection dir=ArrowDirection.Down, float uiOffset = 0.0f)
	{
		Reset();

		Target = uiElement;
		_dir = dir;
		// No follower is enabled; LateUpdate places the arrow on the element every frame.
		_uiOffset = uiOffset;

		gameObject.SetActive(true);
	}
	
	public void Remove()
	{
		Reset();
	}

	/// <summary>
	/// fontOffset is used directly as the label's font size, and textOffset becomes the label's
	/// local y under the panel; null or empty text hides the label.
	/// </summary>
	public void SetText(string text, float textOffset = 0.0f, int fontOffset = 80)
	{
		if (!string.IsNullOrEmpty(text))
		{
			_textLabel.gameObject.SetActive(true);
			_textLabel.text = text;
			_textLabel.transform.parent = _arrowPanel.transform;
			_textLabel.transform.localPosition = new Vector3(0, textOffset, 0);
			_textLabel.fontSize = fontOffset;
		}
		else
		{
			_textLabel.gameObject.SetActive(false);
			_textLabel.text = string.Empty;
		}
	}

	protected void Reset()
	{
		gameObject.GetComponent<SVUIFollowTarget>().enabled = false;
		
		Animation.Rewind();
		Animation.Play();

		// Only non-UI targets belong to the arrow and are destroyed; UI elements survive and are
		// just released.
		if (!isOnUILayer(Target))
		{
			Destroy(Target);
		}
		Target = null;
		_targetWidget = null;
		_targetCollider = null;
		
		// Turns every widget under the arrow back on, including inactive children.
		UIWidget[] arrowWidgets = gameObject.GetComponentsInChildren<UIWidget>();
		foreach (UIWidget widget in arrowWidgets)
		{
			widget.enabled = true;
		}
		
		this.transform.localScale = new Vector3(1, 1, 1);

		SetText(null);

		if (ArrowReset != null)
		{
			ArrowReset();
		}
	}

	protected bool isOnUILayer(GameObject obj)
	{
		if (obj == null)
		{
			return false;
		}

		// The UI layer is read from UICamera.current when one is set, otherwise from the layer
		// named "2D_UI", so the result can change with the current camera.
		int UIlayer = (UICamera.current != null) ? UICamera.current.gameObject.layer : LayerMask.NameToLayer("2D_UI");
		return (obj.layer == UIlayer);
	}

	void LateUpdate()
	{
		if (HasTarget() == true)
		{
			// Alpha 1 only when the target and all of its parents are active; otherwise the arrow
			// stays attached but is invisible.
			_arrowPanel.alpha = (Target.activeInHierarchy && Target.activeSelf) ? 1 : 0;
		}
		else if (_arrowPanel.alpha > 0)
		{
			_arrowPanel.alpha = 0;
		}

		// Returns false for a null Target, so the arrow is not moved after removal.
		if (isOnUILayer(Target))
		{
			float offset = _uiOffset * transform.lossyScale.x;

			Vector3 boundsOffset = getColliderOffset();
			boundsOffset *= 0.5f;
			Vector3 posOffset = getPositionOffset(new Vector3(offset, offset, 0), new Vector2(0.5f, 0.5f));
			// Worked example for Down with a centred pivot: collider extents.y 0.2 give 0.2,
			// halved to 0.1; _uiOffset 30 at lossyScale.x 0.01 gives 0.3, so the arrow sits 0.4
			// above the target.
			transform.position = Target.transform.position  + boundsOffset + posOffset;

			transform.eulerAngles  = getRotation();

			Vector3 localPos = transform.localPosition;
			// Fixes the local z only after the world position has been set, so that assignment
			// cannot change it.
			localPos.z = kZDepth;
			transform.localPosition = localPos;
		}
	}

	protected Vector3 getRotation()
	{
		switch(_dir)
		{
		case ArrowDirection.Down:
			return new Vector3(0, 0, 0);
		case ArrowDirection.Right:
			return new Vector3(0, 0, 90);
		case ArrowDirection.Up:
			return new Vector3(0, 0, 180);
		case ArrowDirection.Left:
			// Left turns 180 degrees on x as well as 270 on z, unlike the other directions.
			return new Vector3(180, 0, 270);
		}

		return Vector3.zero;
	}

	protected Vector3 getColliderOffset()
	{
		Vector3 posOffset = Vector3.zero;
		
		// Without a collider the offset is zero, and only the scaled uiOffset moves the arrow.
		if (Target.GetComponent<Collider>() != null)
		{
			// The cache is filled again whenever either value is null, so a target without a
			// UIWidget is queried every frame.
			if (_targetWidget == null || _targetCollider == null)
			{
				_targetWidget = Target.GetComponent<UIWidget>();
				_targetCollider = Target.GetComponent<Collider>();
			}
			
			if (_targetWidget != null && _targetCollider != null)
			{
				posOffset = getPositionOffset(_targetCollider.bounds.extents, _targetWidget.pivotOffset);
			}
			else
			{
				posOffset = getPositionOffset(_targetCollider.bounds.extents, new Vector2(0.5f, 0.5f));
			}
		}
		
		return posOffset;
	}

	/// <summary>
	/// The pivot is doubled into a factor from 0 to 2; Down and Left give positive offsets, Up and
	/// Right negative ones. For example, Up with extents.y 0.2 and pivot y 1 gives y = -0.4.
	/// </summary>
	protected Vector3 getPositionOffset(Vector3 extents, Vector2 pivotOffset)
	{
		Vector3 posOffset = Vector3.zero;
		
		switch(_dir)
		{
		case ArrowDirection.Down:
			posOffset.y = extents.y * (pivotOffset.y * 2);
			break;
		case ArrowDirection.Right:
			posOffset.x = -extents.x * (pivotOffset.x * 2);
			break;
		case ArrowDirection.Up:
			posOffset.y = -extents.y * (pivotOffset.y * 2);
			break;
		case ArrowDirection.Left:
			posOffset.x = extents.x * (pivotOffset.x * 2);
			break;
		}
		
		return posOffset;
	}

	public bool HasTarget()
	{
		return Target != null;
	}
}
