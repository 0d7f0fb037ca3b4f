// Stand-in for UnityEngine.SceneManagement.Scene (engine stand-in): a loaded scene's name and build index.
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		private readonly string m_name;
		private readonly int m_buildIndex;

		internal Scene(string name, int buildIndex)
		{
			m_name = name;
			m_buildIndex = buildIndex;
		}

		public string name
		{
			get { return m_name; }
		}

		public int buildIndex
		{
			get { return m_buildIndex; }
		}
	}
}
