// Stand-in for UnityEngine.Animation (engine stand-in): the legacy animation player, as play state only. It keeps
// one AnimationState per clip; a played clip is playing for its length in game time (or for ever when it loops),
// queued clips start when the ones before them end. Nothing is posed, so Sample does nothing.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public sealed class Animation : Behaviour, IEnumerable
	{
		// The states live beside the component, so a clone builds its own from the clips it was given.
		private static readonly ConditionalWeakTable<Animation, List<AnimationState>> s_States = new ConditionalWeakTable<Animation, List<AnimationState>>();

		[SerializeField] private AnimationClip m_Animation;
		[SerializeField] private AnimationClip[] m_Animations = new AnimationClip[0];
		[SerializeField] private WrapMode m_WrapMode = WrapMode.Default;
		[SerializeField] private bool m_PlayAutomatically = true;
		[SerializeField] private AnimationCullingType m_CullingType = AnimationCullingType.AlwaysAnimate;

		/// <summary>The states, built on first use from the clips; a default clip set to play automatically counts
		/// as playing from then, as it would be from the start of the scene.</summary>
		private List<AnimationState> States
		{
			get
			{
				List<AnimationState> states;
				if (s_States.TryGetValue(this, out states))
					return states;
				states = new List<AnimationState>();
				s_States.Add(this, states);
				if (m_Animations != null)
				{
					foreach (AnimationClip c in m_Animations)
					{
						if (c != null && Find(states, c.name) == null)
							states.Add(new AnimationState(this, c, c.name));
					}
				}
				if (m_Animation != null && Find(states, m_Animation.name) == null)
					states.Add(new AnimationState(this, m_Animation, m_Animation.name));
				if (m_PlayAutomatically && m_Animation != null && enabled && gameObject != null && gameObject.activeInHierarchy)
					Find(states, m_Animation.name).Start(Time.time);
				return states;
			}
		}

		private static AnimationState Find(List<AnimationState> states, string name)
		{
			foreach (AnimationState s in states)
			{
				if (s.name == name)
					return s;
			}
			return null;
		}

		/// <summary>The default clip, which Play() plays.</summary>
		public AnimationClip clip
		{
			get { return m_Animation; }
			set { m_Animation = value; }
		}

		public WrapMode wrapMode
		{
			get { return m_WrapMode; }
			set { m_WrapMode = value; }
		}

		public bool playAutomatically
		{
			get { return m_PlayAutomatically; }
			set { m_PlayAutomatically = value; }
		}

		public AnimationCullingType cullingType
		{
			get { return m_CullingType; }
			set { m_CullingType = value; }
		}

		public AnimationState this[string name]
		{
			get { return Find(States, name); }
		}

		public IEnumerator GetEnumerator()
		{
			return new List<AnimationState>(States).GetEnumerator();
		}

		public int GetClipCount()
		{
			return States.Count;
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState state = Find(States, name);
			return state != null ? state.clip : null;
		}

		/// <summary>Adds the clip under the name (replacing a clip of that name).</summary>
		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip == null)
				return;
			List<AnimationState> states = States;
			AnimationState existing = Find(states, newName);
			if (existing != null)
				existing.Clip = clip;
			else
				states.Add(new AnimationState(this, clip, newName));
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in States)
				{
					if (s.Playing)
						return true;
				}
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState state = Find(States, name);
			return state != null && state.Playing;
		}

		/// <summary>Plays the default clip; false when there is none.</summary>
		public bool Play()
		{
			return m_Animation != null && Play(m_Animation.name);
		}

		/// <summary>Stops the other clips and plays this one (from the start unless it is already playing);
		/// false when there is no clip of that name.</summary>
		public bool Play(string animation)
		{
			List<AnimationState> states = States;
			AnimationState target = Find(states, animation);
			if (target == null)
				return false;
			foreach (AnimationState s in states)
			{
				if (s != target && s.enabled)
					StopState(s);
			}
			if (!target.Playing)
				target.Start(Time.time);
			return true;
		}

		/// <summary>Fades happen at once here: the same as Play.</summary>
		public void CrossFade(string animation)
		{
			Play(animation);
		}

		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation);
		}

		/// <summary>PlayNow starts the clip at once; CompleteOthers starts it when all playing and queued clips
		/// have ended (never, while one of them loops).</summary>
		public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers)
		{
			List<AnimationState> states = States;
			AnimationState target = Find(states, animation);
			if (target == null)
				return null;
			float startAt = Time.time;
			if (queue == QueueMode.CompleteOthers)
			{
				foreach (AnimationState s in states)
				{
					if (s != target && s.enabled)
						startAt = System.Math.Max(startAt, s.EndsAt);
				}
			}
			if (float.IsPositiveInfinity(startAt))
				startAt = float.MaxValue;
			target.Start(startAt);
			return target;
		}

		public AnimationState CrossFadeQueued(string animation, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers)
		{
			return PlayQueued(animation, queue);
		}

		/// <summary>Stops every clip and rewinds it.</summary>
		public void Stop()
		{
			foreach (AnimationState s in States)
				StopState(s);
		}

		public void Stop(string name)
		{
			AnimationState state = Find(States, name);
			if (state != null)
				StopState(state);
		}

		private static void StopState(AnimationState state)
		{
			state.enabled = false;
			state.time = 0f;
		}

		public void Rewind()
		{
			foreach (AnimationState s in States)
				s.time = 0f;
		}

		public void Rewind(string name)
		{
			AnimationState state = Find(States, name);
			if (state != null)
				state.time = 0f;
		}

		/// <summary>Would pose the object at the current times; nothing is posed here.</summary>
		public void Sample()
		{
		}
	}
}
