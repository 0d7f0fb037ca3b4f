/*
 * Greys out a target button: a finder resolves the target object, and if it has a CityUIButton,
 * the button is set to its disabled state and every child sprite and label is tinted grey. The
 * step finishes once the target is found, whether or not it has that button, and fails only when
 * no target can be found.
 */
using UnityEngine;

public class SEDisableButton : SVSequenceEffect
{
    [SerializeField]
    protected GameObjectFinder _targetFinder;
    
    protected override void OnValidateTask()
    {
        base.OnValidateTask();

        // The finder must be configured and pass its own validation, checked in that order, with
        // only the first failure reported.
        if (!_targetFinder.IsValid)
        {
            Fail("No valid finder specified to choose a target for the arrow!");
        }
        else if (!_targetFinder.ValidateFinder())
        {
            Fail("Validation failed for target finder!");
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
        GameObject target;

        if (!_targetFinder.TryGetTarget(out target))
        {
            Fail("Could not find a target to attach the arrow to!");
        }
        else
        {
            var button = target.GetComponent<CityUIButton>();
            if (button != null)
            {
                button.SetState(UIButtonColor.State.Disabled, true);
                
                // Tinting children by hand also covers the sprites and labels inside the button,
                // beyond the colour set by the button's disabled state.
                UISprite[] sprites = target.GetComponentsInChildren<UISprite>();
                if (sprites != null)
                {
                    foreach (UISprite sprite in sprites)
                    {
                        sprite.color = Color.grey;
                    }
                }

                UILabel[] labels = target.GetComponentsInChildren<UILabel>();
                if (labels != null)
                {
                    foreach (UILabel label in labels)
                    {
                        label.color = Color.grey;
                    }
                }
            }
            Finish();
        }
    }
}
