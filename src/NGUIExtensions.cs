/*
 * Tints a progress bar's foreground if it is a UIBasicSprite, and otherwise does nothing.
 */
using UnityEngine;


public static class NGUIExtensions
{
	public static void SetColor(this UIProgressBar progressBar, Color color)
	{
		UIBasicSprite basicSprite = progressBar.foregroundWidget as UIBasicSprite;
		if (basicSprite != null)
		{
			basicSprite.color = color;
		}
	}
}
