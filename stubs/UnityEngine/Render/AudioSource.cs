// Stand-in for UnityEngine.AudioSource (engine stand-in): play state only; a played clip is playing for its length
// in game time (for ever when looping). No sound is made.
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		[SerializeField] private AudioClip m_AudioClip;
		[SerializeField] private bool m_Loop;
		[SerializeField] private float m_Volume = 1f;
		private bool m_Playing;
		private float m_PlayStart;

		public AudioClip clip
		{
			get { return m_AudioClip; }
			set { m_AudioClip = value; }
		}

		public bool loop
		{
			get { return m_Loop; }
			set { m_Loop = value; }
		}

		public float volume
		{
			get { return m_Volume; }
			set { m_Volume = Mathf.Clamp01(value); }
		}

		public bool isPlaying
		{
			get
			{
				if (m_Playing && !m_Loop && (m_AudioClip == null || Time.time - m_PlayStart >= m_AudioClip.length))
					m_Playing = false;
				return m_Playing;
			}
		}

		public void Play()
		{
			m_Playing = true;
			m_PlayStart = Time.time;
		}

		public void Stop()
		{
			m_Playing = false;
		}
	}
}
