// Stand-in for UnityEngine.RenderTexture (engine stand-in): a render target of a size and format; nothing is
// ever rendered into it.
namespace UnityEngine
{
	public sealed class RenderTexture : Texture
	{
		[SerializeField] private int m_Width;
		[SerializeField] private int m_Height;
		[SerializeField] private int m_DepthBits;
		[SerializeField] private RenderTextureFormat m_Format;
		[SerializeField] private bool m_MipMap;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = width;
			m_Height = height;
			m_DepthBits = depth;
			m_Format = format;
		}

		public RenderTexture(int width, int height, int depth)
			: this(width, height, depth, RenderTextureFormat.Default)
		{
		}

		/// <summary>The render texture that ReadPixels reads and rendering goes to (null: the screen).</summary>
		public static RenderTexture active { get; set; }

		public override int width
		{
			get { return m_Width; }
		}

		public override int height
		{
			get { return m_Height; }
		}

		public int depth
		{
			get { return m_DepthBits; }
			set { m_DepthBits = value; }
		}

		public RenderTextureFormat format
		{
			get { return m_Format; }
			set { m_Format = value; }
		}

		public bool useMipMap
		{
			get { return m_MipMap; }
			set { m_MipMap = value; }
		}

		/// <summary>Makes this texture the global shader texture of that name.</summary>
		public void SetGlobalShaderProperty(string propertyName)
		{
			Shader.SetGlobalTexture(propertyName, this);
		}

		/// <summary>Tells the graphics card the contents may go: there are none to drop.</summary>
		public void DiscardContents()
		{
		}

		// For tests (EngineLoop.Reset): rendering goes to the screen again.
		internal static void ResetStatics()
		{
			active = null;
		}
	}
}
