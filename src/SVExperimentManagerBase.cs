using System;
using UnityEngine;

/// <summary>
/// The base of the game's experiment manager: when the experiments a player is in bring new
/// overrides of the game data's settings, OnNewExperimentOverrides tells the managers that read
/// those settings to read them again.
/// </summary>
public abstract class SVExperimentManagerBase : MonoBehaviour
{
	public static event Action OnNewExperimentOverrides;

	protected static void RaiseNewExperimentOverrides()
	{
		Action handler = OnNewExperimentOverrides;
		if (handler != null)
		{
			handler();
		}
	}
}
