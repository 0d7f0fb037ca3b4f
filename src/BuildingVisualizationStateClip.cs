/*
 * Adds three sprite names to an animation state clip for display.
 */
using System;
using UnityEngine;

[Serializable]
public class BuildingVisualizationStateClip : AnimationStateClip
{
	public string spriteName1;
	public string spriteName2;
	public string spriteName3;
}
