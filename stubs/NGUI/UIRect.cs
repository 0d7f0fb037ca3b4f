// Stand-in for NGUI's UIRect (NGUI UI library stand-in): the base of widgets and panels. It caches its transform and
// holds the four edge anchors; UpdateAnchors moves the edges onto the anchor targets.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	/// <summary>
	/// One edge's anchor: the edge sits at the point <c>relative</c> of the way across the target's rectangle, plus
	/// <c>absolute</c> pixels.
	/// </summary>
	[System.Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative = 0f;
		public int absolute = 0;

		public AnchorPoint()
		{
		}

		public AnchorPoint(float relative)
		{
			this.relative = relative;
		}

		public void Set(Transform target, float relative, float absolute)
		{
			this.target = target;
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	private Transform mTrans;
	private GameObject mGo;

	public Transform cachedTransform
	{
		get
		{
			if (mTrans == null)
			{
				mTrans = transform;
			}
			return mTrans;
		}
	}

	public GameObject cachedGameObject
	{
		get
		{
			if (mGo == null)
			{
				mGo = gameObject;
			}
			return mGo;
		}
	}

	public abstract float alpha { get; set; }

	/// <summary>
	/// True when any edge has a target.
	/// </summary>
	public bool isAnchored
	{
		get
		{
			return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null;
		}
	}

	protected virtual void Awake()
	{
		mTrans = transform;
		mGo = gameObject;
	}

	/// <summary>
	/// Takes new anchor targets into use. The targets are read afresh on every UpdateAnchors, so there is nothing
	/// cached to drop.
	/// </summary>
	public void ResetAnchors()
	{
	}

	/// <summary>
	/// Moves the anchored edges onto their targets now.
	/// </summary>
	public void UpdateAnchors()
	{
		if (isAnchored)
		{
			OnAnchor();
		}
	}

	/// <summary>
	/// Called every frame by the player loop; keeps anchored edges on their targets.
	/// </summary>
	public void Update()
	{
		if (isAnchored)
		{
			UpdateAnchors();
		}
	}

	protected virtual void OnAnchor()
	{
	}

	/// <summary>
	/// The corners of the rectangle an anchor aims at, in world space: bottom-left, top-left, top-right,
	/// bottom-right. A widget or panel gives its own rectangle; anything else (the root) gives the screen.
	/// </summary>
	protected static Vector3[] GetTargetCorners(Transform target)
	{
		UIRect rect = target.GetComponent<UIRect>();
		if (rect != null)
		{
			Vector3[] corners = rect.worldCorners;
			if (corners != null)
			{
				return corners;
			}
		}
		// The root, or a plain object: the screen as the UI sees it, centred on the target.
		float h = UIRoot.GetPixelSizeAdjustment(target.gameObject);
		float halfW = Screen.width * h * 0.5f;
		float halfH = Screen.height * h * 0.5f;
		return new Vector3[]
		{
			target.TransformPoint(new Vector3(-halfW, -halfH, 0f)),
			target.TransformPoint(new Vector3(-halfW, halfH, 0f)),
			target.TransformPoint(new Vector3(halfW, halfH, 0f)),
			target.TransformPoint(new Vector3(halfW, -halfH, 0f)),
		};
	}

	/// <summary>
	/// This rectangle's corners in world space, or null when it has none of its own.
	/// </summary>
	public virtual Vector3[] worldCorners
	{
		get { return null; }
	}
}
