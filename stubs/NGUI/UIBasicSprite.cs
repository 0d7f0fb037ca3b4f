// Stand-in for NGUI's UIBasicSprite (NGUI UI library stand-in): the shared part of sprites and textures, here the
// fill amount that filled sprites (meters, progress bars) show.
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
	[SerializeField] protected float mFillAmount = 1f;

	/// <summary>
	/// How much of the sprite shows, 0 to 1.
	/// </summary>
	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}
}
