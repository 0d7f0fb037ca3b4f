/*
 * Publishes cloud-shadow shader globals and draws a scrolling cloud texture into the current
 * RalraVioCamera's shadow texture. Both steps run in OnPostRender and only on the instance
 * SVSingleCurrent reports as current. The cloud colour and UV transform are taken from
 * RalraVioCamera.Current when one exists.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class RalraVioCloudsController : MonoBehaviour
{
	public static System.Action CurrentRalravioCloudsControllerChanged;

	public static RalraVioCloudsController Current {
		get { return SVSingleCurrent<RalraVioCloudsController>.Current; }
	}
	
	private void OnEnable(){
		SVSingleCurrent<RalraVioCloudsController>.OnEnable(this, CurrentRalravioCloudsControllerChanged);
	}
	
	private void OnDisable(){
		SVSingleCurrent<RalraVioCloudsController>.OnDisable(this);
	}
	
	private void Start(){
		SVSingleCurrent<RalraVioCloudsController>.OnStart(this);
	}
	
	private void OnDestroy(){
		SVSingleCurrent<RalraVioCloudsController>.OnDestroy(this);
	}

	public bool cloudsEnabled = true;

	public float cloudsIntensity;
	public float cloudsIntensity1;
	
	public Color cloudsColor = new Color(0.0f, 0.0f, 0.0f, 1.0f);
	
	public Material cloudRenderMaterial = null;
	/// <summary>
	/// Cached from RalraVioCamera.Current.ShadowTexture while null; once set it is not refreshed.
	/// </summary>
	private RenderTexture cloudsTextureRender;	// automatically set from RalraVioCamera
	public Texture cloudTexture;
	
	public Vector2 cloudsSpeed = new Vector2(0.01f, 0.01f);
	public Vector2 cloudsSpeed1 = new Vector2(0.01f, 0.01f);
	
	public Vector2 cloudsTiling = new Vector2(1.0f, 1.0f);
	
	// ----- GLOBAL SHADER PROPERTIES ------
	private string cloudsSpeedProperty = "g_CloudsShadowSpeed";
	private string cloudsSpeed1Property = "g_CloudsShadowSpeed1";
	private string cloudsTilingProperty = "g_CloudsTiling";
	private string cloudsIntensityProperty = "g_CloudsIntensity";
	private string cloudsIntensity1Property = "g_CloudsIntensity1";
	private string cloudsTextureProperty = "g_CloudsTexture";
	private string cloudsColorProperty = "g_CloudsColor";
	private string cloudsSTProperty = "g_Cloud_ST";

	/// <summary>
	/// Unity calls OnPostRender after a camera renders, so this only runs on a GameObject that has
	/// a camera.
	/// </summary>
	void OnPostRender()
	{

		if (Current == this)
		{
			SetShaderParameters();
			UpdateCloudTexture();		
		}	
	}
	
	void SetShaderParameters()
	{
		if (cloudsTextureRender != null)
		{
			Shader.SetGlobalTexture(cloudsTextureProperty, cloudsTextureRender);
		}
		// Stays zero when no RalraVioCamera is current.
		Vector4 luxmapST = Vector4.zero;
		if (RalraVioCamera.Current != null)
		{
			// While a RalraVioCamera is current, the inspector colour is overwritten by its shadow
			// colour, and the ST stays zero without one.
			cloudsColor = RalraVioCamera.Current.cameraSettings.shadowColor;
			luxmapST = RalraVioCamera.Current.GetLuxmapST();

		}
		Shader.SetGlobalVector(cloudsSpeedProperty, cloudsSpeed);
		Shader.SetGlobalVector(cloudsSpeed1Property, cloudsSpeed1);
		Shader.SetGlobalVector(cloudsTilingProperty, cloudsTiling);
		if(cloudsEnabled)
		{
			// Clamped to 0..1; for example, 1.5 becomes 1 and -0.2 becomes 0.
			Shader.SetGlobalFloat(cloudsIntensityProperty, Mathf.Min(Mathf.Max(cloudsIntensity , 0f), 1f));
			Shader.SetGlobalFloat(cloudsIntensity1Property, Mathf.Min(Mathf.Max(cloudsIntensity1, 0f), 1f));
			
		}
		else
		{
			// Disabling clouds zeroes both intensities rather than leaving the old values in
			// place.
			Shader.SetGlobalFloat(cloudsIntensityProperty, 0);
			Shader.SetGlobalFloat(cloudsIntensity1Property, 0);
		}
		Shader.SetGlobalColor(cloudsColorProperty, cloudsColor);
		Shader.SetGlobalVector(cloudsSTProperty,luxmapST);
		
	}
	
	void UpdateCloudTexture()
	{	
		if (cloudsTextureRender == null && RalraVioCamera.Current != null) {
			cloudsTextureRender = RalraVioCamera.Current.ShadowTexture;
		}
		
		
		if (cloudTexture != null && cloudsTextureRender != null && cloudRenderMaterial != null)
		{
			// Draws the cloud texture through the material into the same texture the shadow camera
			// renders.
			Graphics.Blit(cloudTexture, cloudsTextureRender, cloudRenderMaterial);
		}
	}

}
