/*
 * Shows or hides a HUD element and sets how interactive it looks. After finding the target,
 * OnStart sets its active state from _setActive. It then uses _toggle to enable or disable its
 * collider, tint child sprites white or grey, and set its button to Normal or Disabled. The two
 * flags are independent; for example, _setActive true with _toggle false leaves the element
 * visible but greyed out and not clickable.
 */
using UnityEngine;

public class SEToggleHUDElement : SVSequenceEffect
{
    [SerializeField] protected GameObjectFinder _hudTargetFinder;
    [SerializeField] protected bool _toggle;
    [SerializeField] protected bool _setActive;

    protected override void OnValidateTask()
    {
        base.OnValidateTask();

        // Only IsValid is checked here, so the finder is not run through ValidateFinder before
        // use.
        if (!_hudTargetFinder.IsValid)
        {
            Fail("No target finder specified to choose a HUD element!");
            return;
        }
    }

    protected override void OnStart()
    {
        base.OnStart();

        GameObject target = null;
        if (!_hudTargetFinder.TryGetTarget(out target))
        {
            Fail("Could not find a target in the HUD!");
            return;
        }

        //Set the HUD element's active state
        target.SetActive(_setActive);

        //Toggle the collider if we find one
        Collider targetCollider;
        targetCollider = target.GetComponent<Collider>();
        if (targetCollider != null)
        {
            targetCollider.enabled = _toggle;
        }
        
        //Toggle any sprite meshes we find
        UISprite[] targetSprites = target.GetComponentsInChildren<UISprite>();
        if (targetSprites != null)
        {
            for (int i = 0, iend = targetSprites.Length; i < iend; ++i)
            {
                UISprite curSprite = targetSprites[i];
                curSprite.color = _toggle ? Color.white : Color.grey;
            }
        }

        //Toggle the button if we find one
        UIButton targetButton = target.GetComponent<UIButton>();
        if (targetButton != null)
        {
            // Passing true as the second argument to SetState applies the state immediately.
            UIButtonColor.State state = _toggle ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled;
            targetButton.SetState(state, true);
        }

        Finish();
    }
}
