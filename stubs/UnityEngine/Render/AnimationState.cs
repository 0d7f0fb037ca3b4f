// Stand-in for UnityEngine.AnimationState (engine stand-in): one clip's play state inside an Animation. Its time
// runs with game time while it is enabled; a clip that does not loop stops (and rewinds) at its end.
namespace UnityEngine
{
	public sealed class AnimationState
	{
		private readonly Animation m_Owner;
		private AnimationClip m_Clip;
		private string m_Name;
		private bool m_Enabled;
		private float m_Weight;
		private WrapMode m_WrapMode;
		// The time had at the game time m_Stamp; for a queued state m_Stamp lies ahead and time waits till then.
		private float m_BaseTime;
		private float m_Stamp;

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			m_Owner = owner;
			m_Clip = clip;
			m_Name = name;
			m_WrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
		}

		internal AnimationClip Clip
		{
			get { return m_Clip; }
			set { m_Clip = value; }
		}

		private static float Now
		{
			get { return Time.time; }
		}

		private WrapMode EffectiveWrapMode
		{
			get { return m_WrapMode != WrapMode.Default ? m_WrapMode : m_Owner.wrapMode; }
		}

		internal bool Loops
		{
			get
			{
				WrapMode mode = EffectiveWrapMode;
				return mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever;
			}
		}

		// Ends a finished clip that does not loop: disabled and rewound, as the engine does.
		private void Refresh()
		{
			if (!m_Enabled || Loops)
				return;
			if (RawTime >= length)
			{
				m_Enabled = false;
				m_BaseTime = 0f;
				m_Stamp = Now;
			}
		}

		private float RawTime
		{
			get
			{
				if (!m_Enabled)
					return m_BaseTime;
				float elapsed = Now - m_Stamp;
				return elapsed > 0f ? m_BaseTime + elapsed : m_BaseTime;
			}
		}

		/// <summary>Enabled and started (a queued state starts when the ones before it end).</summary>
		internal bool Playing
		{
			get
			{
				Refresh();
				return m_Enabled && Now >= m_Stamp;
			}
		}

		/// <summary>The game time at which this state will have played to its end (infinity when it loops or is stopped).</summary>
		internal float EndsAt
		{
			get
			{
				Refresh();
				if (!m_Enabled || Loops)
					return float.PositiveInfinity;
				return System.Math.Max(Now, m_Stamp) + (length - RawTime);
			}
		}

		internal void Start(float startsAt)
		{
			m_BaseTime = 0f;
			m_Stamp = startsAt;
			m_Enabled = true;
			m_Weight = 1f;
		}

		public string name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public AnimationClip clip
		{
			get { return m_Clip; }
		}

		public float length
		{
			get { return m_Clip != null ? m_Clip.length : 0f; }
		}

		public bool enabled
		{
			get
			{
				Refresh();
				return m_Enabled;
			}
			set
			{
				Refresh();
				if (value == m_Enabled)
					return;
				m_BaseTime = RawTime;
				m_Stamp = Now;
				m_Enabled = value;
			}
		}

		public float time
		{
			get
			{
				Refresh();
				return RawTime;
			}
			set
			{
				m_BaseTime = value;
				m_Stamp = Now;
			}
		}

		public float normalizedTime
		{
			get
			{
				float len = length;
				return len > 0f ? time / len : 0f;
			}
			set { time = value * length; }
		}

		public float weight
		{
			get { return m_Weight; }
			set { m_Weight = value; }
		}

		/// <summary>A state converts to true while it exists.</summary>
		public static implicit operator bool(AnimationState state)
		{
			return (object)state != null;
		}

		public WrapMode wrapMode
		{
			get { return m_WrapMode; }
			set { m_WrapMode = value; }
		}
	}
}
