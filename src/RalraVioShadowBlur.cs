/*
 * After the camera renders, this blurs Source into Destination, which both default to the camera's
 * target texture. The image is first downsampled into a temporary texture. It then bounces between
 * two temporaries for blurIterations pass pairs, and the result is copied out. The work is skipped
 * when CityDefconManager reports a defcon below minDefcon. Start disables the component if image
 * effects or the shader are unsupported.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Image Effects/Blur/RalraVioShadowBlur")]
public class RalraVioShadowBlur : MonoBehaviour
{
	public enum BlurType
	{
		StandardGauss = 0,
		SgxGauss = 1,
	}
	
	[Range(0, 2)]
	public int downsample = 1;
	
	[Range(0.0f, 10.0f)]
	public float blurSize = 3.0f;
	
	[Range(1, 4)]
	public int blurIterations = 2;
	
	public int minDefcon = 4;
	
	public BlurType blurType= BlurType.StandardGauss ;

	public Shader blurShader;
	
	/// <summary>
	/// Static, so every instance shares one material, built from the blurShader of whichever
	/// instance first reads it.
	/// </summary>
	static private Material m_Material = null;
	
	public RenderTexture Source { get; set; }
	public RenderTexture Destination { get; set; }

	protected Material material {
		get {
			if (m_Material == null) {
				m_Material = new Material (blurShader);
				m_Material.hideFlags = HideFlags.HideAndDontSave;
			}
			return m_Material;
		}
	}

	/// <summary>
	/// Disabling any instance destroys the shared material. Unity's null check then treats it as
	/// null, so the getter builds a new one on next use.
	/// </summary>
	protected void OnDisable() {
		if( m_Material ) {
			DestroyImmediate( m_Material );
		}
	}

	protected void Start()
	{
		// Disable if we don't support image effects
		if(!SystemInfo.supportsImageEffects)
		{
			enabled = false;
			return;
		}

		// Disable the image effect if the shader can't
		// run on the users graphics card
		if(!blurShader || !material.shader.isSupported )
		{
			enabled = false;
			return;
		}
	}

	private void OnPostRender()
	{
		if( CityDefconManager.Instance != null && CityDefconManager.Instance.GetDefcon() < minDefcon ) return;
		
		// Both default to the same camera texture, so the blur is written back in place.
		if( Source == null || Destination == null )
		{
			if( this.GetComponent<Camera>() != null )
			{
				Source = this.GetComponent<Camera>().targetTexture;
				Destination = this.GetComponent<Camera>().targetTexture;
			}
		}
		if( Source == null || Destination == null ) return;
		
		
		Material mat = material;
		// With downsample 1 and blurSize 3, widthMod is 0.5 and the parameter is (1.5, -1.5).
		float widthMod = 1.0f / (1 << downsample);
		Vector3 parameter = new Vector4 (blurSize * widthMod, -blurSize * widthMod, 0.0f, 0.0f);
		mat.SetVector ("_Parameter", parameter);

		// Each downsample level halves the size, so 1920x1080 at level 2 becomes 480x270.
		int rtW = Source.width >> downsample;
		int rtH = Source.height >> downsample;

		// downsample
		RenderTexture rt = RALRAVIORenderTexture.GetTemporary (rtW, rtH, 0);
		rt.filterMode = FilterMode.Bilinear;
		RenderTexture quarterBlur = RALRAVIORenderTexture.GetTemporary (rtW, rtH, 0);
		quarterBlur.filterMode = FilterMode.Bilinear;

		if(downsample == 0)
		{
			Graphics.Blit(Source, rt, mat, 0);
		}
		
		else
		{
			Graphics.Blit (Source, rt, mat, 1);
		}


		// Standard blur uses passes 2 and 3; Sgx uses 4 and 5.
		var passOffs = blurType == BlurType.StandardGauss ? 1 : 3;
		
		for(int i = 0; i < blurIterations; i++) 
		{
			// The spread grows by one each iteration. The second pass of the example above uses
			// (2.5, -2.5).
			float iterationOffs = (i*1.0f);
			parameter = new Vector4 (blurSize * widthMod + iterationOffs, -blurSize * widthMod - iterationOffs , 0.0f, 0.0f);
			mat.SetVector ("_Parameter", parameter);

			quarterBlur.DiscardContents();
			Graphics.Blit (rt, quarterBlur, mat, 1 + passOffs);
			rt.DiscardContents();
			Graphics.Blit (quarterBlur, rt, mat, 2 + passOffs);
		}

		Destination.DiscardContents ();
		Graphics.Blit (rt, Destination);

		// Both temporaries are released on every frame that reaches the blur.
		RALRAVIORenderTexture.ReleaseTemporary (rt);
		RALRAVIORenderTexture.ReleaseTemporary (quarterBlur);
	}
}
