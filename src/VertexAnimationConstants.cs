using UnityEngine;

/// <summary>
/// The vertex animations buildings play (squish on a tap, drop on placement, rotate skew, the
/// construction and move-in bounces, the area-of-effect vortex bend) and the selection pulse
/// settings. One per game; made on first use when the scene has none.
///
/// Track values: "_SquishY" squashes (negative) or stretches (positive) the height, with the width
/// following the other way; "_OffsetY" lifts the building by a share of its height; "_Skew" leans
/// it sideways (mirrored for an inverted rotation).
/// </summary>
public class VertexAnimationConstants : MonoBehaviourSingleton<VertexAnimationConstants>
{
	private const string SQUISH = "_SquishY";
	private const string OFFSET = "_OffsetY";
	private const string SKEW = "_Skew";

	[SerializeField] protected float _pulsePeriodSeconds = 1.2f;
	[SerializeField] protected float _pulseStrength = 0.45f;
	[SerializeField] protected Color _pulseColor = new Color(1f, 0.95f, 0.6f, 1f);
	[SerializeField] protected float _selectedAlpha = 1f;

	public VertexAnimationData SquishAnimationData;
	public VertexAnimationData LiftAnimationData;
	public VertexAnimationData DropAnimationData;
	public VertexAnimationData StretchAnimationData;
	public VertexAnimationData JumpAnticipationData;
	public VertexAnimationData JumpAnimationData;
	public VertexAnimationData HopAnticipationData;
	public VertexAnimationData ConstructionSettleAnimationData;
	public VertexAnimationData MoveInBounceAnimationData;
	public VertexAnimationData MoveInSettleAnimationData;
	public VertexAnimationData CommunitySettleAnimationData;
	public VertexAnimationData LevelUpAnimationData;
	public VertexAnimationData RotateAnimationData;
	public VertexAnimationData HouseChargeAnimationData;
	public VertexAnimationData VortexAnimationData;

	public static VertexAnimationConstants Instance
	{
		get { return Singleton; }
	}

	public float PulseStrength
	{
		get { return _pulseStrength; }
	}

	public Color PulseColor
	{
		get { return _pulseColor; }
	}

	/// <summary>
	/// The "_Fade" value of a selected building's materials.
	/// </summary>
	public float SelectedAlpha
	{
		get { return _selectedAlpha; }
	}

	/// <summary>
	/// How far the pulse phase moves per second (radians): half a turn of the cosine per period.
	/// </summary>
	public float GetPulseDelta()
	{
		return _pulsePeriodSeconds > 0f ? Mathf.PI / _pulsePeriodSeconds : 0f;
	}

	void Awake()
	{
		BuildAnimations();
	}

	private static AnimationCurve Curve(params float[] timeValuePairs)
	{
		Keyframe[] keys = new Keyframe[timeValuePairs.Length / 2];
		for (int i = 0; i < keys.Length; i++)
		{
			keys[i] = new Keyframe(timeValuePairs[i * 2], timeValuePairs[i * 2 + 1]);
		}
		return new AnimationCurve(keys);
	}

	private static VertexAnimationData.PropertyTrack Squish(AnimationCurve curve)
	{
		return new VertexAnimationData.PropertyTrack(SQUISH, curve, 1f, false, false);
	}

	private static VertexAnimationData.PropertyTrack Offset(AnimationCurve curve)
	{
		return new VertexAnimationData.PropertyTrack(OFFSET, curve, 1f, false, true);
	}

	/// <summary>
	/// The animations not set on the scene's object get the game's defaults.
	/// </summary>
	private void BuildAnimations()
	{
		if (SquishAnimationData == null)
			SquishAnimationData = new VertexAnimationData(VertexAnimationName.SQUISH, 0.5f,
				Squish(Curve(0f, 0f, 0.15f, -0.22f, 0.3f, 0.12f, 0.42f, -0.04f, 1f, 0f)));
		if (LiftAnimationData == null)
			LiftAnimationData = new VertexAnimationData(VertexAnimationName.SQUISH, 0.4f,
				Squish(Curve(0f, 0f, 0.5f, 0.12f, 1f, 0.05f)),
				Offset(Curve(0f, 0f, 1f, 0.3f)));
		if (DropAnimationData == null)
			DropAnimationData = new VertexAnimationData(VertexAnimationName.DROP, 0.35f,
				Offset(Curve(0f, 0.3f, 0.6f, 0f, 1f, 0f)),
				Squish(Curve(0f, 0.1f, 0.6f, -0.2f, 0.8f, 0.06f, 1f, 0f)));
		if (StretchAnimationData == null)
			StretchAnimationData = new VertexAnimationData(VertexAnimationName.SQUISH, 0.4f,
				Squish(Curve(0f, 0f, 0.5f, 0.2f, 1f, 0f)));
		if (JumpAnticipationData == null)
			JumpAnticipationData = new VertexAnimationData(VertexAnimationName.SQUISH, 0.3f,
				Squish(Curve(0f, 0f, 1f, -0.2f)));
		if (JumpAnimationData == null)
			JumpAnimationData = new VertexAnimationData(VertexAnimationName.SQUISH, 0.6f,
				Squish(Curve(0f, -0.2f, 0.25f, 0.15f, 0.8f, -0.1f, 1f, 0f)),
				Offset(Curve(0f, 0f, 0.45f, 0.5f, 0.8f, 0f, 1f, 0f)));
		if (HopAnticipationData == null)
			HopAnticipationData = new VertexAnimationData(VertexAnimationName.SQUISH, 0.2f,
				Squish(Curve(0f, 0f, 0.5f, -0.1f, 1f, 0f)));
		if (ConstructionSettleAnimationData == null)
			ConstructionSettleAnimationData = new VertexAnimationData(VertexAnimationName.SQUISH, 0.6f,
				Squish(Curve(0f, 0f, 0.2f, -0.18f, 0.45f, 0.1f, 0.7f, -0.04f, 1f, 0f)));
		if (MoveInBounceAnimationData == null)
			MoveInBounceAnimationData = new VertexAnimationData(VertexAnimationName.SQUISH, 0.5f,
				Squish(Curve(0f, 0f, 0.3f, -0.12f, 0.65f, 0.08f, 1f, 0f)));
		if (MoveInSettleAnimationData == null)
			MoveInSettleAnimationData = new VertexAnimationData(VertexAnimationName.SQUISH, 0.5f,
				Squish(Curve(0f, 0f, 0.4f, -0.06f, 0.75f, 0.03f, 1f, 0f)));
		if (CommunitySettleAnimationData == null)
			CommunitySettleAnimationData = new VertexAnimationData(VertexAnimationName.SQUISH, 0.6f,
				Squish(Curve(0f, 0f, 0.25f, -0.15f, 0.5f, 0.08f, 0.75f, -0.03f, 1f, 0f)));
		if (LevelUpAnimationData == null)
			LevelUpAnimationData = new VertexAnimationData(VertexAnimationName.SQUISH, 0.8f,
				Squish(Curve(0f, 0f, 0.15f, -0.15f, 0.4f, 0.2f, 0.75f, -0.08f, 1f, 0f)),
				Offset(Curve(0f, 0f, 0.4f, 0.3f, 0.75f, 0f, 1f, 0f)));
		if (RotateAnimationData == null)
			RotateAnimationData = new VertexAnimationData(VertexAnimationName.ROTATE, 0.4f,
				new VertexAnimationData.PropertyTrack(SKEW, Curve(0f, 0f, 0.3f, 0.3f, 0.65f, -0.1f, 1f, 0f), 1f, true, false));
		if (HouseChargeAnimationData == null)
			HouseChargeAnimationData = new VertexAnimationData(VertexAnimationName.SQUISH, 0.5f,
				Squish(Curve(0f, 0f, 0.2f, 0.15f, 0.5f, -0.1f, 0.8f, 0.03f, 1f, 0f)));
		if (VortexAnimationData == null)
			VortexAnimationData = new VertexAnimationData(VertexAnimationName.SKEW, 1f).SetVortex(
				1f, 2f, 2f, 3f,
				Curve(0f, 0f, 0.5f, 0.5f, 1f, 1f),
				Curve(0f, 0f, 0.5f, 0.5f, 1f, 1f),
				0.7f, 0.5f);
	}
}
