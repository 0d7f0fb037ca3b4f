using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Settings for doobers (collected resources flying to their HUD display), per resource and
/// context, with a default for the rest. It lives on the UI root and is added there on first use.
/// </summary>
public class DooberManager : MonoBehaviour
{
	/// <summary>
	/// How a doober flies.
	/// </summary>
	[Serializable]
	public class DooberParams
	{
		public float flightSeconds = 0.8f;
		public ZTween.Ease ease = ZTween.Ease.EaseInOutQuad;
		/// <summary>
		/// Scale it shrinks to on arrival.
		/// </summary>
		public float endScale = 0.5f;
	}

	/// <summary>
	/// The settings for one resource in one context; an empty resource name matches any.
	/// </summary>
	[Serializable]
	public class DooberParamsContext
	{
		public string resourceName;
		public DooberParamsContextName context;
		public DooberParams DooberParams = new DooberParams();
	}

	private static DooberManager _instance;

	public List<DooberParamsContext> contexts = new List<DooberParamsContext>();
	public DooberParams defaultParams = new DooberParams();

	public static DooberManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<DooberManager>();
				if (_instance == null && SVUIManager.Instance != null)
				{
					_instance = SVUIManager.Instance.gameObject.AddComponent<DooberManager>();
				}
			}
			return _instance;
		}
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	/// <summary>
	/// The settings for that resource in that context: an exact match, else one for any resource
	/// in that context, else the defaults.
	/// </summary>
	public DooberParamsContext GetContextData(string resourceName, DooberParamsContextName context)
	{
		DooberParamsContext anyResource = null;
		foreach (DooberParamsContext entry in contexts)
		{
			if (entry == null || entry.context != context)
			{
				continue;
			}
			if (entry.resourceName == resourceName)
			{
				return entry;
			}
			if (string.IsNullOrEmpty(entry.resourceName) && anyResource == null)
			{
				anyResource = entry;
			}
		}
		if (anyResource != null)
		{
			return anyResource;
		}
		DooberParamsContext fallback = new DooberParamsContext();
		fallback.resourceName = resourceName;
		fallback.context = context;
		fallback.DooberParams = defaultParams;
		return fallback;
	}
}
