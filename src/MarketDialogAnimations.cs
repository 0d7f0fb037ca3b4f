/*
 * Plays the open and close tween groups for a market dialog, its HUD and its tabs, and calls back
 * once the longest group has had time to finish. Each play first kills the opposite direction's
 * tweens and any pending callback coroutine, so an open right after a close, or the reverse, does
 * not overlap. Any of the six groups may be left unassigned and is then skipped, but the submenu
 * is always used.
 */
using UnityEngine;
using System.Collections;
using System;

public class MarketDialogAnimations : MonoBehaviour
{
    [SerializeField]protected UISimpleTweenerGroup _dialogOpenTweeners;
    [SerializeField]protected UISimpleTweenerGroup _dialogCloseTweeners;
    [SerializeField]protected UISimpleTweenerGroup _hudOpenTweeners;
    [SerializeField]protected UISimpleTweenerGroup _hudCloseTweeners;
    [SerializeField]protected UISimpleTweenerGroup _tabsOpenTweeners;
    [SerializeField]protected UISimpleTweenerGroup _tabsCloseTweeners;
    [SerializeField]protected GameObject _subMenu; //Full submenu that we don't want to activate while animations play. (ex. Submenu is a scrollable list and we want the list to be inactive during the animation)


    /// <summary>
    /// Pending callback coroutines are stopped along with the object.
    /// </summary>
    void OnDestroy()
    {
        StopAllCoroutines();
    }

    public void PlayOpenAnimation(Action callback)
    {
        if (_dialogCloseTweeners != null) { _dialogCloseTweeners.KillTweens(); }
        if (_hudCloseTweeners != null) { _hudCloseTweeners.KillTweens(); }
        if (_tabsCloseTweeners != null) { _tabsCloseTweeners.KillTweens(); }

        // This also cancels a pending close callback, which would otherwise deactivate the submenu
        // after it has been reopened.
        StopAllCoroutines();
        _subMenu.SetActive(true);

        // Starting from float.MinValue lets Mathf.Max pick the longest assigned group; groups of
        // 0.3, 0.5 and 0.4 seconds make the callback wait 0.5 seconds.
        float animationLength = float.MinValue;
        if (_dialogOpenTweeners != null)
        {
            animationLength = Mathf.Max(animationLength, _dialogOpenTweeners.AnimationSeconds);
            _dialogOpenTweeners.DoTween(null);
        }
        if (_hudOpenTweeners != null)
        {
            animationLength = Mathf.Max(animationLength, _hudOpenTweeners.AnimationSeconds);
            _hudOpenTweeners.DoTween(null);
        }
        if (_tabsOpenTweeners != null)
        {
            animationLength = Mathf.Max(animationLength, _tabsOpenTweeners.AnimationSeconds);
            _tabsOpenTweeners.DoTween(null);
        }

        if (callback != null)
        {
            StartCoroutine(TriggerCallbackAfterDelay(callback, animationLength));
        }
    }

    public void PlayCloseAnimation(Action callback)
    {
        //Tweener Groups
        if (_dialogOpenTweeners != null) { _dialogOpenTweeners.KillTweens(); }
        if (_hudOpenTweeners != null) { _hudOpenTweeners.KillTweens(); }
        if (_tabsOpenTweeners != null) { _tabsOpenTweeners.KillTweens(); }

        StopAllCoroutines();

        float animationLength = float.MinValue;
        if (_dialogCloseTweeners != null)
        {
            animationLength = Mathf.Max(animationLength, _dialogCloseTweeners.AnimationSeconds);
            _dialogCloseTweeners.DoTween(null);
        }
        if (_hudCloseTweeners != null)
        {
            animationLength = Mathf.Max(animationLength, _hudCloseTweeners.AnimationSeconds);
            _hudCloseTweeners.DoTween(null);
        }
        if (_tabsCloseTweeners != null)
        {
            animationLength = Mathf.Max(animationLength, _tabsCloseTweeners.AnimationSeconds);
            _tabsCloseTweeners.DoTween(null);
        }

        // The delayed step always runs, even with a null callback, because it is what deactivates
        // the submenu.
        StartCoroutine(TriggerCallbackAfterDelay(()=> {
            _subMenu.SetActive(false);
            if (callback != null)
            {
                callback();
            }
        }, animationLength));
    }

    public void PlayBuyAnimation(Action callback)
    {
        PlayCloseAnimation(callback);
    }

    public void SetOpenTweensToBeginning()
    {
        if (_dialogOpenTweeners != null)
        {
            _dialogOpenTweeners.SetupAllTweens();
        }
        if (_hudOpenTweeners != null)
        {
            _hudOpenTweeners.SetupAllTweens();
        }
        if (_tabsOpenTweeners != null)
        {
            _tabsOpenTweeners.SetupAllTweens();
        }
    }

    /// <summary>
    /// Both HUD groups are killed, then the open group is set up again with the same call
    /// SetOpenTweensToBeginning uses; HideTabs does the same for the tabs.
    /// </summary>
    public void HideHud()
    {
        if (_hudOpenTweeners != null)
        {
            _hudOpenTweeners.KillTweens();
        }
        if (_hudCloseTweeners != null)
        {
            _hudCloseTweeners.KillTweens();
        }
        if (_hudOpenTweeners != null)
        {
            _hudOpenTweeners.SetupAllTweens();
        }
    }

    public void HideTabs()
    {
        if (_tabsOpenTweeners != null)
        {
            _tabsOpenTweeners.KillTweens();
        }
        if (_tabsCloseTweeners != null)
        {
            _tabsCloseTweeners.KillTweens();
        }
        if (_tabsOpenTweeners != null)
        {
            _tabsOpenTweeners.SetupAllTweens();
        }
    }

    private IEnumerator TriggerCallbackAfterDelay(Action callback, float delay)
    {
        yield return new WaitForSeconds(delay);

        if (callback != null)
        {
            callback();
        }
    }
}
