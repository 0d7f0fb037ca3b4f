/*
 * Starts a fade-in on the peep. It then either finishes after one frame, leaving the fade running,
 * or waits the full fade time so the next interaction begins after the fade.
 */
using UnityEngine;
using System.Collections;

public class PIFadeIn : PeepInteraction
{
	private const float DEFAULT_FADE_TIME = 0.25f;
	private float _fadeTime;
	private bool _immediateReturn;
	
	public PIFadeIn(float fadeTime = DEFAULT_FADE_TIME, bool immediateReturn = true)
	{
		_fadeTime = fadeTime;
		_immediateReturn = immediateReturn;
	}
	
	public override IEnumerator Run(InteractionController controller)
	{
		PeepInteractionController pic = controller as PeepInteractionController;
		
		pic.Peep.FadeIn(_fadeTime);

		if (_immediateReturn)
		{
			yield return null;
		}

		else
		{
			yield return new WaitForSeconds(_fadeTime);
		}
	}
}
