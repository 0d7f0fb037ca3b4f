// Stand-in for UnityEngine.WWWForm (engine stand-in): the fields of a form to post with WWW (multipart/form-data).
using System.Collections.Generic;

namespace UnityEngine
{
	public class WWWForm
	{
		internal sealed class Field
		{
			public string name;
			public byte[] contents;
			public string fileName;
		}

		internal readonly List<Field> m_fields = new List<Field>();

		public void AddBinaryData(string fieldName, byte[] contents, string fileName)
		{
			m_fields.Add(new Field { name = fieldName, contents = contents ?? new byte[0], fileName = fileName });
		}
	}
}
