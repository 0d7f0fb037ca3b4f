/*
 * Each frame, in edit mode as well as play mode, turns on exactly one of the
 * CV_OCEAN_ON/CV_OCEAN_OFF shader keywords and pushes the wave, shoreline, horizon and fresnel
 * settings as global shader values. The wave offset is worked out from the speeds, scale and level
 * time, then wrapped so it stays small.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class OceanController : MonoBehaviour {
	public bool OceanEnabled = false;

	/// <summary>
	/// Global shader property names written in LateUpdate; shaders read these values by the same
	/// names.
	/// </summary>
	string waveScaleProperty = "g_WaveScale4";
	string waveOffsetProperty = "g_WaveOffset";
	string shoreWaveSpeedProperty = "g_ShoreWaveSpeed";
	string horizonColorProperty = "g_HorizonColor";
	string fresnelMultiplierProperty = "g_FresnelMul";

	[Range(0.001f,1f)]public float WaveScale = 0.01f;
	public Vector4 WaveSpeedUV = new Vector4(-80,-85,75,65);
	[Range(1,10)]public float WaveSpeedMultiplier = 1f;
	[Range(0.5f, 5f)]public float FresnelScale = 1f;
	public Color HorizonColor = new Color(1f,1f,1f);
	[Range(0, 5)]public float ShorelineWaveSpeed = 0.5f;

	/// <summary>
	/// Goes through SVSingleton, which finds the first OceanController in the scene and caches it.
	/// </summary>
	public static OceanController Instance {
		get {
			return SVSingleton<OceanController>.Get();
		}
	}
	
	private void Start () {
	}

	private void LateUpdate () {
		if (OceanEnabled) {
			Shader.EnableKeyword("CV_OCEAN_ON");
			Shader.DisableKeyword("CV_OCEAN_OFF");

		}
		else {
			Shader.EnableKeyword("CV_OCEAN_OFF");
			Shader.DisableKeyword("CV_OCEAN_ON");

		}
		
		
		Vector4 tWaveSpeeds = WaveSpeedUV;
		float tWaveSpeedMag = WaveSpeedMultiplier;
		tWaveSpeeds *= tWaveSpeedMag;
		
		float scaleFactorFloat = WaveScale;
		
		Vector4 tWaveScales = new Vector4(scaleFactorFloat, 
		                                  scaleFactorFloat,
		                                  scaleFactorFloat,
		                                  scaleFactorFloat);
		
		// Time divided by 20 slows the scroll.
		double time = Time.timeSinceLevelLoad / 20.0;
		
		// Wrapped to [-0.5, 0.5]. For example, x with speed -80, multiplier 1 and scale 0.01 at 20
		// seconds gives -0.8, which wraps to 0.2.
		Vector4 tWaveOffset = new Vector4((float)Math.IEEERemainder(tWaveSpeeds.x * tWaveScales.x * time,1),
		                                  (float)Math.IEEERemainder(tWaveSpeeds.y * tWaveScales.y * time,1),
		                                  (float)Math.IEEERemainder(tWaveSpeeds.z * tWaveScales.z * time,1),
		                                  (float)Math.IEEERemainder(tWaveSpeeds.w * tWaveScales.w * time,1));
		
		
		Shader.SetGlobalVector(waveOffsetProperty, tWaveOffset);
		Shader.SetGlobalVector(waveScaleProperty, tWaveScales);
		Shader.SetGlobalFloat(shoreWaveSpeedProperty, ShorelineWaveSpeed);
		Shader.SetGlobalColor(horizonColorProperty, HorizonColor);
		Shader.SetGlobalFloat(fresnelMultiplierProperty, FresnelScale);
	}
}
