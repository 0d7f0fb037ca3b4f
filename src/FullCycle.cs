using System;

/// <summary>
/// A shuffled deck of the numbers 0 to count-1: each comes up exactly once per cycle of count
/// draws, in an order fixed by the seed. The same seed and start index give the same draws, so a
/// saved seed and index resume the deck where it was; after the last card the same order repeats.
/// </summary>
public class FullCycle
{
	private readonly int[] _order;
	private int _index;

	public FullCycle(int seed, int count, int startIndex)
	{
		_order = new int[Math.Max(1, count)];
		for (int i = 0; i < _order.Length; i++)
		{
			_order[i] = i;
		}

		Random random = new Random(seed);
		for (int i = _order.Length - 1; i > 0; i--)
		{
			int j = random.Next(i + 1);
			int swap = _order[i];
			_order[i] = _order[j];
			_order[j] = swap;
		}

		_index = Math.Max(0, startIndex);
	}

	/// <summary>The next card of the deck.</summary>
	public int NextInt()
	{
		int value = _order[_index % _order.Length];
		_index++;
		return value;
	}
}
