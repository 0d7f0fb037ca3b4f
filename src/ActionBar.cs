using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The bar that opens over the tapped building: its name and level, a status line, an optional
/// subheader and paying player, and the buttons that the building's components add when it
/// spawns. Buttons are laid out left to right by position, in the order they were added.
/// </summary>
public class ActionBar : CityUIDialog
{
	public enum ButtonPosition
	{
		MoreLeft,
		Center,
		Right
	}

	public UILabel nameLabel;
	public UILabel levelLabel;
	public UILabel statusLabel;
	public UILabel subheaderLabel;
	public GameObject playerInfoContainer;
	public UILabel playerInfoLabel;
	public UIGrid buttonGrid;
	public GameObject dropTableTooltip;

	private readonly List<KeyValuePair<ButtonPosition, Transform>> _buttons = new List<KeyValuePair<ButtonPosition, Transform>>();

	/// <summary>
	/// Where buttons go: the grid, or the bar itself without one.
	/// </summary>
	private GameObject ButtonParent
	{
		get { return buttonGrid != null ? buttonGrid.gameObject : gameObject; }
	}

	/// <summary>
	/// Adds a button made from the prefab (a GameObject, or a component on one) at that position
	/// and returns its T component (null, logged, when the prefab is missing or has none).
	/// RefreshGrid lays it out.
	/// </summary>
	public T AddButton<T>(Object prefab, ButtonPosition position) where T : ActionBarButton
	{
		GameObject buttonPrefab = prefab as GameObject;
		if (buttonPrefab == null && prefab is Component)
		{
			buttonPrefab = ((Component)prefab).gameObject;
		}
		if (buttonPrefab == null)
		{
			Debug.LogError("ActionBar.AddButton: no button prefab");
			return null;
		}
		GameObject buttonObject = NGUITools.AddChild(ButtonParent, buttonPrefab);
		buttonObject.name = buttonPrefab.name;
		T button = buttonObject.GetComponent<T>();
		if (button == null)
		{
			Debug.LogError("ActionBar.AddButton: " + buttonPrefab.name + " has no " + typeof(T).Name);
		}
		_buttons.Add(new KeyValuePair<ButtonPosition, Transform>(position, buttonObject.transform));
		return button;
	}

	/// <summary>
	/// The buttons' transforms, in layout order.
	/// </summary>
	public List<Transform> AllButtons()
	{
		List<Transform> buttons = new List<Transform>();
		foreach (KeyValuePair<ButtonPosition, Transform> entry in OrderedButtons())
		{
			buttons.Add(entry.Value);
		}
		return buttons;
	}

	public void RemoveAllButtons()
	{
		foreach (KeyValuePair<ButtonPosition, Transform> entry in _buttons)
		{
			if (entry.Value != null)
			{
				entry.Value.parent = null;
				Destroy(entry.Value.gameObject);
			}
		}
		_buttons.Clear();
	}

	/// <summary>
	/// Lays the buttons out by position, then in the order they were added.
	/// </summary>
	public void RefreshGrid()
	{
		int index = 0;
		foreach (KeyValuePair<ButtonPosition, Transform> entry in OrderedButtons())
		{
			entry.Value.SetSiblingIndex(index++);
		}
		if (buttonGrid != null)
		{
			buttonGrid.Reposition();
		}
	}

	private List<KeyValuePair<ButtonPosition, Transform>> OrderedButtons()
	{
		_buttons.RemoveAll(entry => entry.Value == null);
		List<KeyValuePair<ButtonPosition, Transform>> ordered = new List<KeyValuePair<ButtonPosition, Transform>>();
		foreach (ButtonPosition position in new[] { ButtonPosition.MoreLeft, ButtonPosition.Center, ButtonPosition.Right })
		{
			foreach (KeyValuePair<ButtonPosition, Transform> entry in _buttons)
			{
				if (entry.Key == position)
				{
					ordered.Add(entry);
				}
			}
		}
		return ordered;
	}

	/// <summary>
	/// Shows the name, and the level when it is above 0.
	/// </summary>
	public void SetNameAndLevel(string itemName, int level)
	{
		if (nameLabel != null)
		{
			nameLabel.text = itemName;
		}
		if (levelLabel != null)
		{
			levelLabel.text = level > 0 ? level.ToString() : string.Empty;
			levelLabel.gameObject.SetActive(level > 0);
		}
	}

	/// <summary>
	/// Shows a status line; empty hides it.
	/// </summary>
	public void SetStatus(string status)
	{
		SetOptionalLabel(statusLabel, status);
	}

	public void SetSubheaderText(string text)
	{
		SetOptionalLabel(subheaderLabel, text);
	}

	/// <summary>
	/// Shows the player with that id (a franchise partner) on the bar.
	/// </summary>
	public void SetPlayerInfo(string playerId)
	{
		if (playerInfoContainer != null)
		{
			playerInfoContainer.SetActive(!string.IsNullOrEmpty(playerId));
		}
		SetOptionalLabel(playerInfoLabel, playerId);
	}

	public bool IsTooltipShown()
	{
		return dropTableTooltip != null && dropTableTooltip.activeSelf;
	}

	public void HideDropTableTooltipImmediately()
	{
		if (dropTableTooltip != null)
		{
			dropTableTooltip.SetActive(false);
		}
	}

	private static void SetOptionalLabel(UILabel label, string text)
	{
		if (label != null)
		{
			label.text = text ?? string.Empty;
			label.gameObject.SetActive(!string.IsNullOrEmpty(text));
		}
	}
}
