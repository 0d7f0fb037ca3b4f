/*
 * On a tap, cross-fades into a randomly picked animation and queues "Take 001" after it. Further
 * taps are ignored until that clip's length has elapsed. Drags and all other gestures are never
 * consumed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RandomAnimationPlayer : SVTouchBehavior
{
    public List<string> animationNames;
    private bool _isAnimating;

    public override bool OnTouch(SVGestureEvent gesture)
    {
        if (gesture is SVDragEvent)
            return false;

        // At least two names are needed. The integer Range excludes its upper bound, so the index
        // runs from 0 to Count-1.
        if (gesture is SVTapEvent && animationNames != null && animationNames.Count > 1 && !_isAnimating)
        {
            int randomIndex = Random.Range(0, animationNames.Count);

            GetComponent<Animation>().CrossFade(animationNames[randomIndex], 1.25f);
            GetComponent<Animation>().CrossFadeQueued("Take 001");

            StartCoroutine(AnimationComplete(GetComponent<Animation>()[animationNames[randomIndex]].length));

            _isAnimating = true;
        }

        return false;
    }

    IEnumerator AnimationComplete(float delay)
    {
        yield return new WaitForSeconds(delay);
        _isAnimating = false;
    }
}
