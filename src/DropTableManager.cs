using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Keeps the decks of the drop tables drawn as loot decks. A table's deck holds its drop items as
/// cards, each in proportion to its drop rate (out of 100 cards for the whole table, at least one
/// for a drop with any chance; one each when no drop has a rate), shuffled; cards are dealt from
/// it until it is empty, then a new deck is shuffled. The decks in play are saved with the user
/// blob, so a reload deals on from the same deck.
/// </summary>
public class DropTableManager : MonoBehaviour, IUserBlobCallbacks2
{
	private const int kCardsPerDeck = 100;

	public static DropTableManager Instance { get; private set; }

	private readonly Dictionary<string, List<int>> _decks = new Dictionary<string, List<int>>();

	public void Awake()
	{
		Instance = this;
		SVGameManager.Instance.RegisterComponentForUserBlob(this);
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// Deals the next card of the table's deck: the index of one of its first numCards drop items.
	/// </summary>
	public int DealCard(ProtoDropTable table, int numCards)
	{
		string key = table != null && !string.IsNullOrEmpty(table.id) ? table.id : string.Empty;
		List<int> deck;
		if (!_decks.TryGetValue(key, out deck))
		{
			deck = new List<int>();
			_decks[key] = deck;
		}
		// Cards of a deck shuffled for a table that has since changed are thrown away.
		deck.RemoveAll(card => card < 0 || card >= numCards);
		if (deck.Count == 0)
		{
			Shuffle(table, numCards, deck);
		}
		int dealt = deck[deck.Count - 1];
		deck.RemoveAt(deck.Count - 1);
		SVGameManager.RequestSaveUserBlob();
		return dealt;
	}

	private static void Shuffle(ProtoDropTable table, int numCards, List<int> deck)
	{
		float total = 0f;
		for (int i = 0; i < numCards; i++)
		{
			total += Rate(table, i);
		}
		for (int i = 0; i < numCards; i++)
		{
			int copies = total > 0f ? Mathf.RoundToInt(Rate(table, i) / total * kCardsPerDeck) : 1;
			if (copies == 0 && Rate(table, i) > 0f)
			{
				copies = 1;
			}
			for (int c = 0; c < copies; c++)
			{
				deck.Add(i);
			}
		}
		if (deck.Count == 0)
		{
			for (int i = 0; i < numCards; i++)
			{
				deck.Add(i);
			}
		}
		for (int i = deck.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			int swap = deck[i];
			deck[i] = deck[j];
			deck[j] = swap;
		}
	}

	private static float Rate(ProtoDropTable table, int index)
	{
		if (table == null || table.dropItems == null || index >= table.dropItems.Length || table.dropItems[index] == null)
		{
			return 0f;
		}
		return Mathf.Max(0f, table.dropItems[index].dropRate);
	}

	public BlobSaveDictionary GetBlobDataToSave()
	{
		BlobSaveDictionary data = new BlobSaveDictionary();
		foreach (KeyValuePair<string, List<int>> deck in _decks)
		{
			data.Add(deck.Key, new BlobSaveList(deck.Value.GetEnumerator(), true));
		}
		return data;
	}

	public void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
	{
		_decks.Clear();
		foreach (KeyValuePair<string, object> entry in membersAndValues)
		{
			System.Collections.IEnumerable cards = entry.Value as System.Collections.IEnumerable;
			if (cards == null || entry.Value is string)
			{
				continue;
			}
			List<int> deck = new List<int>();
			foreach (object card in cards)
			{
				deck.Add(Convert.ToInt32(card, CultureInfo.InvariantCulture));
			}
			_decks[entry.Key] = deck;
		}
	}
}
