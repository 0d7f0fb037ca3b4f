// Stand-in for UnityEngine.TextAsset (engine stand-in): the contents of a text or binary file in Resources.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly byte[] m_bytes;

		internal TextAsset(byte[] bytes)
		{
			m_bytes = bytes;
		}

		public byte[] bytes
		{
			get { return (byte[])m_bytes.Clone(); }
		}

		// The bytes read as UTF-8 (a byte-order mark is skipped).
		public string text
		{
			get
			{
				int start = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_bytes, start, m_bytes.Length - start);
			}
		}

		public override string ToString()
		{
			return text;
		}
	}
}
