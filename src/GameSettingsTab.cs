/*
 * Makes a row of tabs act as one choice. Each tab listens to its button, and Select turns off
 * every other tab under the same parent, then turns itself on by swapping its selected and
 * unselected objects and raises Selected.
 */
using System;
using UnityEngine;

/// <summary>
/// A tab button. Clicking it, or Select, marks it selected, marks its sibling tabs unselected and
/// raises Selected.
/// </summary>
public class GameSettingsTab : MonoBehaviour
{
	public event Action<GameSettingsTab> Selected;

	[SerializeField] protected SVButtonCallDelegate _button;
	[SerializeField] protected GameObject _selectedContent;
	[SerializeField] protected GameObject _unselectedContent;

	public bool IsSelected { get; private set; }

	private void Awake()
	{
		if (_button == null)
		{
			// Without an assigned button, one on the same GameObject is used.
			_button = GetComponent<SVButtonCallDelegate>();
		}
		if (_button != null)
		{
			_button.Clicked += OnClicked;
		}
		ShowSelected(IsSelected);
	}

	private void OnDestroy()
	{
		if (_button != null)
		{
			_button.Clicked -= OnClicked;
		}
	}

	private void OnClicked(object sender, EventArgs e)
	{
		Select();
	}

	public void Select()
	{
		if (transform.parent != null)
		{
			foreach (GameSettingsTab sibling in transform.parent.GetComponentsInChildren<GameSettingsTab>(true))
			{
				// GetComponentsInChildren also returns deeper tabs and this one, so only direct
				// siblings are cleared.
				if (sibling != this && sibling.transform.parent == transform.parent)
				{
					sibling.ShowSelected(false);
				}
			}
		}
		ShowSelected(true);
		if (Selected != null)
		{
			Selected(this);
		}
	}

	private void ShowSelected(bool selected)
	{
		IsSelected = selected;
		if (_selectedContent != null)
		{
			_selectedContent.SetActive(selected);
		}
		if (_unselectedContent != null)
		{
			_unselectedContent.SetActive(!selected);
		}
	}
}
