using System;
using UnityEngine;

/// <summary>
/// The lighting a RalraVio camera hands its shaders: two directional lights, the ambient light,
/// the shadow colour and the specular highlight. A value type, so a camera always has one (all
/// lights off and black until set).
/// </summary>
[Serializable]
public struct RalraVioCameraSettings
{
	public Color directionalLightColor;
	public float directionalLightIntensity;
	public Color directionalLight2Color;
	public float directionalLight2Intensity;
	public Color ambientLightColor;
	public float ambientLightIntensity;
	public Color shadowColor;
	public Color specularColor;
	public float specularStrength;
}
