// Stand-in for NGUI's UIInput (NGUI UI library stand-in): a text field. It keeps the typed value (cut to
// characterLimit) and shows it on its label, or defaultText while the value is empty.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public UILabel label;
	public int characterLimit = 0;

	[SerializeField] protected string mValue = "";
	[SerializeField] protected string mDefaultText = "";

	private static UIInput mSelection;

	public string value
	{
		get { return mValue; }
		set
		{
			string v = value ?? "";
			if (characterLimit > 0 && v.Length > characterLimit)
			{
				v = v.Substring(0, characterLimit);
			}
			mValue = v;
			UpdateLabel();
		}
	}

	public string defaultText
	{
		get { return mDefaultText; }
		set
		{
			mDefaultText = value ?? "";
			UpdateLabel();
		}
	}

	/// <summary>
	/// Whether this field has the keyboard focus; only one field has it at a time.
	/// </summary>
	public bool isSelected
	{
		get { return mSelection == this; }
		set
		{
			if (value)
			{
				UIInput previous = mSelection;
				mSelection = this;
				if (previous != null && previous != this)
				{
					previous.UpdateLabel();
				}
			}
			else if (mSelection == this)
			{
				mSelection = null;
			}
			UpdateLabel();
		}
	}

	private void UpdateLabel()
	{
		if (label != null)
		{
			label.text = string.IsNullOrEmpty(mValue) && !isSelected ? mDefaultText : mValue;
		}
	}
}
