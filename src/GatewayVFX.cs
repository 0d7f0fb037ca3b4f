using System;
using UnityEngine;

/// <summary>
/// One effect a gateway plays at a moment of its animation: the effect prefab, the name of the
/// node (under the gateway's effect node prefab) it appears at, and how long after the moment.
/// </summary>
[Serializable]
public class GatewayVFX
{
	public GameObject vfxPrefab;
	public string parentNodeName;
	public float vfxSpawnDelaySeconds;
}
