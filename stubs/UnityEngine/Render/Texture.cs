// Stand-in for UnityEngine.Texture (engine stand-in): the base of the textures; size and sampling settings.
namespace UnityEngine
{
	public class Texture : Object
	{
		[SerializeField] private FilterMode m_FilterMode = FilterMode.Bilinear;
		[SerializeField] private TextureWrapMode m_WrapMode = TextureWrapMode.Repeat;
		[SerializeField] private int m_AnisoLevel = 1;

		/// <summary>In pixels; given by the kind of texture.</summary>
		public virtual int width
		{
			get { return 0; }
		}

		public virtual int height
		{
			get { return 0; }
		}

		public FilterMode filterMode
		{
			get { return m_FilterMode; }
			set { m_FilterMode = value; }
		}

		public TextureWrapMode wrapMode
		{
			get { return m_WrapMode; }
			set { m_WrapMode = value; }
		}

		public int anisoLevel
		{
			get { return m_AnisoLevel; }
			set { m_AnisoLevel = value; }
		}
	}
}
