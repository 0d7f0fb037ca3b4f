/*
 * Builds a pick-one list. Init adds one card per key/value option under the grid, shows each value
 * as label text, keeps its key, and maps the card's button to the card. A click looks that button
 * up in the map, hands the card's key to the callback, then closes the dialog. DialogDestroyed
 * unsubscribes every mapped button from the click handler.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SelectionTextCard : MonoBehaviour
{
	public string Text
	{
		get
		{
			return _label.text;
		}
	}
	[SerializeField]
	protected UILabel _label;

	public string stringValue;

	public void Init(KeyValuePair<string, string> text)
	{
		// The value is what the player sees; the key is what the callback receives.
		_label.text = text.Value;
		stringValue = text.Key;
	}
}

public class SelectionTextDialog : CityUIDialog 
{
	public delegate void SelectedCallback(string text);

	[SerializeField]
	protected GameObject _cardPrefab;

	[SerializeField]
	protected UILabel _title;

	public UIGrid itemGrid;

	private Dictionary<SVButtonCallDelegate, SelectionTextCard> _gridObjects = new Dictionary<SVButtonCallDelegate, SelectionTextCard>();

	private event SelectedCallback OnFinished;

	public void Init(string title, List<KeyValuePair<string,string>> options, SelectedCallback callback)
	{
		_title.text = title;
		OnFinished += callback;
		for (int i = 0; i < options.Count; i++)
		{
			GameObject go = NGUITools.AddChild(itemGrid.gameObject, _cardPrefab);
			SelectionTextCard card = go.GetComponent<SelectionTextCard>();
			SVButtonCallDelegate button = SVGameObjectUtil.GetComponentInChildren<SVButtonCallDelegate>(go);
			if (card != null)
			{
				card.Init(options[i]);
				button.Clicked += OnTextSelected;
			}
			_gridObjects.Add(button, card);
		}
	}

	protected override void DialogDestroyed()
	{
		foreach (SVButtonCallDelegate button in _gridObjects.Keys)
		{
			button.Clicked -= OnTextSelected;
		}
		_gridObjects = null;
	}

	private void OnTextSelected(object sender, EventArgs e)
	{
		SVButtonCallDelegate button = sender as SVButtonCallDelegate;
		if (button != null)
		{
			SelectionTextCard card;
			// Only buttons that Init registered are in the map, so clicks from any other sender
			// are ignored.
			if (_gridObjects.TryGetValue(button, out card))
			{
				if (card != null)
				{
					OnFinished(card.stringValue);
					CloseDialog(false);
				}
			}
		}
	}
}
