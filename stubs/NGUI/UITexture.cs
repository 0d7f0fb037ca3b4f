// Stand-in for NGUI's UITexture (NGUI UI library stand-in): a widget that shows a whole texture, optionally
// through its own material.
using UnityEngine;

public class UITexture : UIBasicSprite
{
	[SerializeField] private Texture mTexture;
	[SerializeField] private Material mMat;

	public Texture mainTexture
	{
		get
		{
			if (mTexture != null)
			{
				return mTexture;
			}
			return mMat != null ? mMat.mainTexture : null;
		}
		set { mTexture = value; }
	}

	public Material material
	{
		get { return mMat; }
		set { mMat = value; }
	}
}
