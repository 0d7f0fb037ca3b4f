/*
 * Hides a tooltip's parent object when its button is clicked. Both references are optional and are
 * null-checked.
 */
using System;
using UnityEngine;

public class ProfileTooltipCloser : MonoBehaviour
{
	[SerializeField]
	protected SVButtonCallDelegate _clicker;

	[SerializeField]
	protected GameObject _tooltipParent;

	private void Start()
	{
		if (_clicker != null)
		{
			_clicker.Clicked += ColliderClicked;
		}
	}

	private void ColliderClicked(object sender, EventArgs e)
	{
		if (_tooltipParent != null)
		{
			_tooltipParent.SetActive(false);
		}
	}
}
