/*
 * Fades the peep out, passing the despawn choice to the peep's fade, and ends the interaction only
 * after the fade time has passed.
 */
using UnityEngine;
using System.Collections;

public class PIFadeOut : PeepInteraction
{
	public const float DEFAULT_FADE_TIME = 0.25f;
	private float _fadeTime;
	private bool _despawn;
	
	public PIFadeOut(float fadeTime = DEFAULT_FADE_TIME, bool despawn = true)
	{
		_fadeTime = fadeTime;
		_despawn = despawn;
	}
	
	public override IEnumerator Run(InteractionController controller)
	{
		PeepInteractionController pic = controller as PeepInteractionController;
		
		pic.Peep.FadeOut(_fadeTime, _despawn);
		
		yield return new WaitForSeconds(_fadeTime);
	}
}
