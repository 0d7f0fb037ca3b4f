// Stand-in for UnityEngine.AnimationClip (engine stand-in): a named clip of a length (seconds), frame rate, wrap
// mode and events; it animates nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		[SerializeField] private float m_Length;
		[SerializeField] private float m_SampleRate = 60f;
		[SerializeField] private WrapMode m_WrapMode = WrapMode.Default;
		[SerializeField] private List<AnimationEvent> m_Events = new List<AnimationEvent>();

		/// <summary>Seconds; fixed by the asset the clip comes from.</summary>
		public float length
		{
			get { return m_Length; }
			internal set { m_Length = value; }
		}

		public float frameRate
		{
			get { return m_SampleRate; }
			set { m_SampleRate = value; }
		}

		public WrapMode wrapMode
		{
			get { return m_WrapMode; }
			set { m_WrapMode = value; }
		}

		/// <summary>A copy of the events, by time.</summary>
		public AnimationEvent[] events
		{
			get { return Events.ToArray(); }
			set
			{
				m_Events = new List<AnimationEvent>(value ?? new AnimationEvent[0]);
				m_Events.Sort((a, b) => a.time.CompareTo(b.time));
			}
		}

		private List<AnimationEvent> Events
		{
			get
			{
				if (m_Events == null)
					m_Events = new List<AnimationEvent>();
				return m_Events;
			}
		}

		public void AddEvent(AnimationEvent evt)
		{
			List<AnimationEvent> list = Events;
			int index = list.Count;
			while (index > 0 && list[index - 1].time > evt.time)
				index--;
			list.Insert(index, evt);
		}
	}
}
