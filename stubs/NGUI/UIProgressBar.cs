// Stand-in for NGUI's UIProgressBar (NGUI UI library stand-in): a value from 0 to 1 shown by how much of the
// foreground widget is filled over the background.
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
	public UIWidget foregroundWidget;
	public UIWidget backgroundWidget;

	[SerializeField] protected float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			mValue = Mathf.Clamp01(value);
			ForceUpdate();
		}
	}

	protected virtual void Start()
	{
		ForceUpdate();
	}

	/// <summary>
	/// Shows the value on the foreground: a sprite is filled that far.
	/// </summary>
	public void ForceUpdate()
	{
		UIBasicSprite sprite = foregroundWidget as UIBasicSprite;
		if (sprite != null)
		{
			sprite.fillAmount = mValue;
		}
	}
}
