/*
 * Fades a full-screen widget's alpha between two values with a linear tween. The sprite container
 * starts hidden, is shown while a fade runs, and is hidden again when a fade ending at zero
 * completes.
 */
using UnityEngine;

public class SVScreenFader : MonoBehaviour
{
    public UIFullScreenWidget FullScreenWidget;
    public GameObject SpriteContainer;
    public float FadeOutTime = 0.3f;
    public float FadeInTime = 0.4f;

    private void Awake()
    {
        if (SpriteContainer != null && SpriteContainer.activeSelf) {
            SpriteContainer.SetActive(false);
        }
    }

    public void FadeIn()
    {
        // The overlay's alpha runs from 1 down to 0, so the container is hidden when this fade
        // finishes.
        FadeTo(1, 0, FadeInTime);
    }

    public void FadeOut()
    {
        FadeTo(0, 1, FadeOutTime);
    }

    public void FadeTo(float alpha0, float alpha1, float fadeTime)
    {
        // Without a widget nothing fades and the container is left as it is.
        if (FullScreenWidget == null) return;
        if (SpriteContainer != null && SpriteContainer.activeSelf == false)
            SpriteContainer.SetActive(true);

        float fadeAlpha = alpha0;
        // The start value is applied at once, before the tween's first update.
        FullScreenWidget.alpha = fadeAlpha;
        ZTween.Custom(
            gameObject,
            alpha1,
            fadeTime, 
            (go, to) => alpha0,
            (go, from, to, ease, ratio) =>
            {
                // Updates are skipped once this component is destroyed or its object is inactive,
                // so the alpha stays at its last value.
                if (this != null && gameObject.activeSelf)
                {
                    fadeAlpha = ease((float)from, (float)to, ratio);
                    FullScreenWidget.alpha = fadeAlpha;
                }
            },
            ZTween.Ease.Linear,
            0,
            data => 
            {
                // Only a fade that ends at exactly 0 hides the container. After FadeOut it stays
                // shown at alpha 1.
                if (this != null && alpha1 == 0 && SpriteContainer != null && SpriteContainer.activeSelf)
                    SpriteContainer.SetActive(false);
            },
            null);
    }
}
