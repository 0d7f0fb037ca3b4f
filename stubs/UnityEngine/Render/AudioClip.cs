// Stand-in for UnityEngine.AudioClip (engine stand-in): a sound of a length in seconds; its samples are a blank placeholder.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		[SerializeField] private float m_Length;

		public float length
		{
			get { return m_Length; }
			internal set { m_Length = value; }
		}
	}
}
