using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A tooltip on the UI: a title and a text, and a place for a model (modelContainer). It closes itself after
/// lifetimeSeconds (0 keeps it) or when closed or dismissed.
/// </summary>
public class SVTooltip : MonoBehaviour
{
	private static readonly List<SVTooltip> _open = new List<SVTooltip>();

	public UILabel titleLabel;
	public UILabel textLabel;
	public GameObject modelContainer;
	public float lifetimeSeconds = 4f;

	private float _closeTime;

	public bool IsOpen
	{
		get { return this != null && _open.Contains(this); }
	}

	/// <summary>
	/// Closes every open tooltip; true when there was one.
	/// </summary>
	public static bool DismissAllTooltips()
	{
		bool any = false;
		foreach (SVTooltip tooltip in _open.ToArray())
		{
			if (tooltip != null)
			{
				tooltip.Close();
				any = true;
			}
		}
		_open.Clear();
		return any;
	}

	/// <summary>
	/// Fills the tooltip and starts its lifetime.
	/// </summary>
	public void Show(string title, string text)
	{
		if (titleLabel != null)
		{
			titleLabel.text = title ?? string.Empty;
		}
		if (textLabel != null)
		{
			textLabel.text = text ?? string.Empty;
		}
		_closeTime = lifetimeSeconds > 0f ? Time.time + lifetimeSeconds : float.MaxValue;
		if (!_open.Contains(this))
		{
			_open.Add(this);
		}
	}

	private void Update()
	{
		if (Time.time >= _closeTime)
		{
			Close();
		}
	}

	public void Close()
	{
		_open.Remove(this);
		if (this != null)
		{
			Destroy(gameObject);
		}
	}

	private void OnDestroy()
	{
		_open.Remove(this);
	}
}
