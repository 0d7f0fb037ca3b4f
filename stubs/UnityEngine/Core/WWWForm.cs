// Stand-in for UnityEngine.WWWForm (engine stand-in): the fields of a form to post with WWW.
using System.Collections.Generic;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, byte[]>> m_fields = new List<KeyValuePair<string, byte[]>>();

		public void AddBinaryData(string fieldName, byte[] contents, string fileName)
		{
			m_fields.Add(new KeyValuePair<string, byte[]>(fieldName, contents));
		}
	}
}
