// Stand-in for NGUI's UILabel (NGUI UI library stand-in): a widget that keeps its text. The printed size is worked
// out from the text alone (each character half the font size wide, each line one font size high), and the
// overflow method decides whether the widget grows to fit it.
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Overflow
	{
		ShrinkContent,
		ClampContent,
		ResizeFreely,
		ResizeHeight,
	}

	[SerializeField] private string mText = "";
	[SerializeField] private int mFontSize = 16;
	[SerializeField] private Overflow mOverflow = Overflow.ShrinkContent;
	[SerializeField] private Color mEffectColor = Color.black;

	public string text
	{
		get { return mText; }
		set
		{
			string v = value ?? "";
			if (mText != v)
			{
				mText = v;
				ProcessText();
			}
		}
	}

	public int fontSize
	{
		get { return mFontSize; }
		set
		{
			value = Mathf.Max(0, value);
			if (mFontSize != value)
			{
				mFontSize = value;
				ProcessText();
			}
		}
	}

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set
		{
			if (mOverflow != value)
			{
				mOverflow = value;
				ProcessText();
			}
		}
	}

	/// <summary>
	/// The colour of the outline or shadow drawn around the text.
	/// </summary>
	public Color effectColor
	{
		get { return mEffectColor; }
		set { mEffectColor = value; }
	}

	/// <summary>
	/// The size the text takes when printed on one line per text line.
	/// </summary>
	public Vector2 printedSize
	{
		get
		{
			string[] lines = (mText ?? "").Split('\n');
			int longest = 0;
			foreach (string line in lines)
			{
				longest = Mathf.Max(longest, line.Length);
			}
			return new Vector2(longest * mFontSize * 0.5f, lines.Length * mFontSize);
		}
	}

	/// <summary>
	/// Resizes the widget to the printed text: both ways for ResizeFreely, the height (wrapping at the current width)
	/// for ResizeHeight; the other methods keep the widget's size.
	/// </summary>
	public void ProcessText()
	{
		if (mOverflow == Overflow.ResizeFreely)
		{
			AssumeNaturalSize();
		}
		else if (mOverflow == Overflow.ResizeHeight)
		{
			float charWidth = mFontSize * 0.5f;
			int perLine = charWidth > 0f ? Mathf.Max(1, Mathf.FloorToInt(width / charWidth)) : int.MaxValue;
			int lineCount = 0;
			foreach (string line in (mText ?? "").Split('\n'))
			{
				lineCount += Mathf.Max(1, (line.Length + perLine - 1) / perLine);
			}
			SetDimensions(width, Mathf.CeilToInt(lineCount * mFontSize));
		}
	}

	/// <summary>
	/// Makes the widget exactly the size of the printed text.
	/// </summary>
	public void AssumeNaturalSize()
	{
		Vector2 size = printedSize;
		SetDimensions(Mathf.CeilToInt(size.x), Mathf.CeilToInt(size.y));
	}
}
