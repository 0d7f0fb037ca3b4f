/*
 * Runs a dialog's life on an NGUI screen. OpenDialog plays an optional sound and clip and, for
 * modal or dismiss-outside dialogs, adds a full-screen collider and a black scrim. It then starts
 * an open tween whose last step raises the static finish-opening event, and a per-open handler
 * waits for that event to switch the full-screen collider on, so outside taps only count once the
 * dialog is fully open. CloseDialog runs its close steps once until IsClosing is cleared: it
 * disables colliders, raises closing notifications and hands removal to SVUIManager at once, after
 * an Animation clip, or after a close tween.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class SVDialog : MonoBehaviour
{
    public int dialogPanelDepth = 51;
    public string dialogIdentifier = "DefaultDialog";
    public bool cacheDialogForever;
    public bool mustManuallyClose;
    public bool overlayDialog;

    // Fall through dangerous.
    public bool letTouchFallThrough;

    public bool AnimateOnOpen;
    public bool AnimateOnClose;
    public bool AnimateOnFocusOutside;
    public bool DismissOnFocusOutside;

    /// <summary>
    /// Created in OpenDialog only for modal or focus-outside dialogs and left null otherwise; it
    /// stays disabled until this dialog's open tween finishes.
    /// </summary>
    private BoxCollider _fullScreenCollider;
    /// <summary>
    /// Set by the per-open handler when this dialog's finish-opening event arrives;
    /// DisableCloseCollider reads it to choose between switching the collider off and clearing the
    /// pending flag.
    /// </summary>
    private bool _finishOpen;

    public bool overrideDefaultOpenTransitionSettings;
    public UIScreenAnchor OpenStartScreenAnchor;
    public UIScreenAnchor OpenEndScreenAnchor;
    public UITransitionStyle OpenTransitionStyle;

    public bool overrideDefaultCloseTransitionSettings;
    public UIScreenAnchor CloseEndScreenAnchor;
    public UITransitionStyle CloseTransitionStyle;

    /// <summary>
    /// Fallback clip names used when the Animation component has no clip named dialogIdentifier
    /// plus _In or _Out.
    /// </summary>
    private string DefaultInAnimName = "uidialog_In";
    private string DefaultOutAnimName = "uidialog_Out";
    public bool isModal = true;

    public bool SwallowTouchesDuringClose = true;

    /// <summary>
    /// Applied to the full-screen collider when opening finishes; DisableCloseCollider clears it if
    /// called before that point.
    /// </summary>
    private bool _enableCloseCollider = true;

    public delegate void UIDialogCloseHandler(SVDialog dialog, bool cancelled);

    public delegate void UIDialogOpenHandler(SVDialog dialog);

    public String modalShroudSpriteName = "scrim-01";

    /// <summary>
    /// Dialog size used by the static tweens: half of it plus hitZoneOffset is the offset passed to
    /// GetWorldPositionForScreenAnchor for an anchored edge.
    /// </summary>
    public UnityEngine.Vector2 hitZone = Vector2.one;
    public UnityEngine.Vector2 hitZoneOffset = Vector2.zero;

    public EaseType openEaseType = EaseType.EaseOutBack;
    public float openDuration = 0.5f;
    public string openSoundId = string.Empty;

    public EaseType closeEaseType = EaseType.EaseOutBack;
    public float closeDuration = 0.5f;
    public string closeSoundId = string.Empty;

    /// <summary>
    /// Backing delegates of the static events below; they are shared by every dialog, so handlers
    /// must filter on the dialog argument.
    /// </summary>
    private static SVDialog.UIDialogOpenHandler _onDialogOpening;

    private static SVDialog.UIDialogOpenHandler _onDialogFinishOpening;

    private static SVDialog.UIDialogCloseHandler _onDialogClosing;

    /// <summary>
    /// The accessors swap the delegate with Interlocked.CompareExchange and retry when another
    /// thread replaced it between the read and the swap, so concurrent subscriptions are not lost.
    /// </summary>
    public static event SVDialog.UIDialogOpenHandler DialogOpening
    {
        add
        {
            SVDialog.UIDialogOpenHandler handler = SVDialog._onDialogOpening;
            SVDialog.UIDialogOpenHandler handler2;
            do
            {
                handler2 = handler;
                handler = global::System.Threading.Interlocked.CompareExchange<SVDialog.UIDialogOpenHandler>(ref SVDialog._onDialogOpening, (SVDialog.UIDialogOpenHandler)global::System.Delegate.Combine(handler2, value), handler);
            }
            while (handler != handler2);
        }
        remove
        {
            SVDialog.UIDialogOpenHandler handler = SVDialog._onDialogOpening;
            SVDialog.UIDialogOpenHandler handler2;
            do
            {
                handler2 = handler;
                handler = global::System.Threading.Interlocked.CompareExchange<SVDialog.UIDialogOpenHandler>(ref SVDialog._onDialogOpening, (SVDialog.UIDialogOpenHandler)global::System.Delegate.Remove(handler2, value), handler);
            }
            while (handler != handler2);
        }
    }

    /// <summary>
    /// Same lock-free add and remove as DialogOpening, on the delegate raised by
    /// RaiseDialogFinishOpening when an open tween ends.
    /// </summary>
    public static event SVDialog.UIDialogOpenHandler DialogFinishOpening
    {
        add
        {
            SVDialog.UIDialogOpenHandler handler = SVDialog._onDialogFinishOpening;
            SVDialog.UIDialogOpenHandler handler2;
            do
            {
                handler2 = handler;
                handler = global::System.Threading.Interlocked.CompareExchange<SVDialog.UIDialogOpenHandler>(ref SVDialog._onDialogFinishOpening, (SVDialog.UIDialogOpenHandler)global::System.Delegate.Combine(handler2, value), handler);
            }
            while (handler != handler2);
        }
        remove
        {
            SVDialog.UIDialogOpenHandler handler = SVDialog._onDialogFinishOpening;
            SVDialog.UIDialogOpenHandler handler2;
            do
            {
                handler2 = handler;
                handler = global::System.Threading.Interlocked.CompareExchange<SVDialog.UIDialogOpenHandler>(ref SVDialog._onDialogFinishOpening, (SVDialog.UIDialogOpenHandler)global::System.Delegate.Remove(handler2, value), handler);
            }
            while (handler != handler2);
        }
    }

    /// <summary>
    /// Same lock-free accessors; CloseDialog raises this with the cancel flag before removal
    /// starts.
    /// </summary>
    public static event SVDialog.UIDialogCloseHandler DialogClosing
    {
        add
        {
            SVDialog.UIDialogCloseHandler handler = SVDialog._onDialogClosing;
            SVDialog.UIDialogCloseHandler handler2;
            do
            {
                handler2 = handler;
                handler = global::System.Threading.Interlocked.CompareExchange<SVDialog.UIDialogCloseHandler>(ref SVDialog._onDialogClosing, (SVDialog.UIDialogCloseHandler)global::System.Delegate.Combine(handler2, value), handler);
            }
            while (handler != handler2);
        }
        remove
        {
            SVDialog.UIDialogCloseHandler handler = SVDialog._onDialogClosing;
            SVDialog.UIDialogCloseHandler handler2;
            do
            {
                handler2 = handler;
                handler = global::System.Threading.Interlocked.CompareExchange<SVDialog.UIDialogCloseHandler>(ref SVDialog._onDialogClosing, (SVDialog.UIDialogCloseHandler)global::System.Delegate.Remove(handler2, value), handler);
            }
            while (handler != handler2);
        }
    }

    public UISprite ModalDimmer { get; set; }

    public bool IgnoreOpen { get; set; }

    public Action CloseDelegate { get; set; }

    public Action CancelDelegate { get; set; }

    /// <summary>
    /// Called from the last step of every TweenIn sequence; the dialog can be null when the tweened
    /// object has no SVDialog.
    /// </summary>
    protected static void RaiseDialogFinishOpening(SVDialog dialog)
    {
        if (SVDialog._onDialogFinishOpening != null)
        {
            SVDialog._onDialogFinishOpening(dialog);
        }
    }

    /// <summary>
    /// Walks from obj up through each parent, so the flag on any enclosing dialog counts; returns
    /// false once it passes the root without a match.
    /// </summary>
    public static bool IsFtueEnabled(GameObject obj)
    {
        Transform transform = obj.transform;

        while (transform != null)
        {
            SVDialog dialog = transform.GetComponent<SVDialog>();

            if (dialog != null && dialog.ftueEnabled)
            {
                return true;
            }

            transform = transform.parent;
        }

        return false;
    }

    /// <summary>
    /// Notifies OnDialogDestroyed subscribers first, then logs a close count under GetStatName when
    /// logCloseStat is set and a StatManager exists.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (SVDialog.OnDialogDestroyed != null)
        {
            SVDialog.OnDialogDestroyed(this);
        }

        if (this.logCloseStat && StatManager.Instance != null)
        {
            StatManager.Instance.TrackCount("dialog", "click", this.GetStatName(), "close", 1);
        }
    }

    public void OpenDialog()
    {
        if (openSoundId != string.Empty)
        {
            SVEngineNotifications.RaiseSound(openSoundId);
        }

        // The dialog-specific clip is tried before the default one. Either way the open tween is
        // forced to linear with zero duration, so it takes no time and the clip, if any, supplies
        // the motion.
        if (this.AnimateOnOpen)
        {
            string animName = dialogIdentifier + "_In";

            if (this.GetComponent<Animation>() != null && this.GetComponent<Animation>()[animName])
            {
                this.GetComponent<Animation>().Play(animName);
            }
            else if (this.GetComponent<Animation>() != null && this.GetComponent<Animation>()[DefaultInAnimName])
            {
                this.GetComponent<Animation>().Play(DefaultInAnimName);
            }

            this.overrideDefaultOpenTransitionSettings = true;
            this.openEaseType = EaseType.Linear;
            this.openDuration = 0.0f;
        }

        // The full-screen collider starts disabled so taps while the dialog tweens in are not
        // caught; it is wired for dismissal only when a focus-outside flag is set.
        if (this.isModal || this.DismissOnFocusOutside || this.AnimateOnFocusOutside)
        {
            this._fullScreenCollider = this.AddFullScreenCollider(false);
            this._fullScreenCollider.enabled = false;

            if (this.DismissOnFocusOutside || this.AnimateOnFocusOutside)
            {
                this.OnOpenDismissOutside(this._fullScreenCollider);
            }

            SVDialog.UIDialogOpenHandler dialogOpenHandler2 = null;

            // Assigned after declaration so the lambda can unsubscribe itself. It ignores other
            // dialogs' events and, on this dialog's, enables the collider unless
            // DisableCloseCollider ran earlier.
            dialogOpenHandler2 = new SVDialog.UIDialogOpenHandler((openedDialog) =>
            {
                if (openedDialog == this)
                {
                    this._finishOpen = true;
                    this._fullScreenCollider.enabled = this._enableCloseCollider;
                    SVDialog._onDialogFinishOpening -= dialogOpenHandler2;
                }
            });
            SVDialog._onDialogFinishOpening += dialogOpenHandler2;
        }

        // Adds a colliding diaphanous box aroud the dialog.
        if (this.isModal)
        {
            this.OnOpenModal();
        }

        // Hooks the dialog's own collider up for dismissal.
        if (this.DismissOnFocusOutside || this.AnimateOnFocusOutside)
        {
            // Passes the dialog's own collider; the as cast yields null for a non-box collider or
            // none, which OnOpenDismissOutside skips.
            this.OnOpenDismissOutside(this.gameObject.GetComponent<Collider>() as BoxCollider);
        }

        // Start tween after the addition of all the components.
        this.TweenIn();

        // Raised after TweenIn has run its synchronous part, so listeners see the dialog already
        // at its start position and scale.
        if (SVDialog._onDialogOpening != null)
        {
            SVDialog._onDialogOpening(this);
        }

        // Logged as a view under GetStatName, pairing with the close count logged in OnDestroy.
        if (logOpenStat && StatManager.Instance != null)
        {
            StatManager.Instance.TrackCount("dialog", "view", this.GetStatName(), 1);
        }
    }

    /// <summary>
    /// Hide dialog. For example, when transaction finish, it move dialog out of camera
    /// rather than destroy.
    /// </summary>
    public virtual void HideDialog()
    {
        // Pushes the container to z -1000, well past the -500 threshold IsHidden checks; does
        // nothing without a container.
        if (null != this.dialogContainer)
        {
            this.dialogContainer.transform.position =
                new Vector3(0f, 0f, -1000f);
        }
    }

    /// <summary>
    /// Unhide dialog.
    /// </summary>
    public virtual void UnhideDialog()
    {
        // Clears IsClosing so a dialog hidden during a close can be closed again by CloseDialog.
        this.IsClosing = false;
        if (null != this.dialogContainer)
        {
            this.dialogContainer.transform.position = Vector3.zero;
        }
    }

    /// <summary>
    /// Determines whether this instance is hidden.
    /// </summary>
    /// <returns><c>true</c> if this instance is hidden; otherwise, <c>false</c>.</returns>
    public bool IsHidden()
    {
        // Compares the container's world z with -500, between the shown z of 0 and the hidden z of
        // -1000.
        return this.dialogContainer.transform.position.z < -500f;
    }

    /// <summary>
    /// Disable the close colliders.
    /// </summary>
    public void DisableCloseCollider()
    {
        // Before opening finishes the collider is still off, so only the flag is cleared and the
        // finish handler then leaves it off; afterwards the collider is switched off directly.
        if (this._finishOpen)
        {
            this._fullScreenCollider.enabled = false;
        }
        else
        {
            this._enableCloseCollider = false;
        }
    }

    // Draws a diaphanous box that serves as a shroud for all the dialog area.
    protected virtual void OnOpenModal()
    {
        // Looks up the atlas holding the sprite and adds it to the container, then sets depth -1
        // so the scrim sorts below widgets of higher depth.
        string scrimSpriteName = this.modalShroudSpriteName;
        UIAtlas atlas = SVUIManager.Instance.GetAtlasForSpriteName(scrimSpriteName);
        UISprite scrim = NGUITools.AddSprite(this.dialogContainer, atlas, scrimSpriteName,
            int.MaxValue);

        // Sized to the full screen plus 100 on x and y, then anchored to the UI root's four edges
        // with zero offsets; ResetAnchors and UpdateAnchors apply the anchors now rather than
        // later.
        scrim.transform.localScale = SVUIManager.Instance.FullScreenDimensions + new Vector3(
            100, 100, 0);
        scrim.depth = -1;
        scrim.color = Color.black;
        scrim.alpha = 0.75f;
        this.ModalDimmer = scrim;

        GameObject root = NGUITools.GetRoot(scrim.gameObject);
        scrim.leftAnchor.Set(root.transform, 0f, 0f);
        scrim.rightAnchor.Set(root.transform, 1f, 0f);
        scrim.bottomAnchor.Set(root.transform, 0f, 0f);
        scrim.topAnchor.Set(root.transform, 1f, 0f);
        scrim.ResetAnchors();
        scrim.UpdateAnchors();

        // moving closer to camera shouldn't be important.
        Vector3 localPosition = scrim.transform.localPosition;
        localPosition.z = -10f;
        scrim.transform.localPosition = localPosition;
    }

    // Makes the given collider forward its touches to the dialog,
    // or close the dialog on tap.
    protected virtual void OnOpenDismissOutside(BoxCollider box)
    {
        // A separate collider, such as the full-screen one, forwards click and drag to the dialog,
        // whose OnClick and OnDrag close it. The dialog's own collider, or any collider when
        // letTouchFallThrough is set, gets strict tap dismissal and forwards presses to
        // UICamera.fallThrough when one is set.
        if (box != null)
        {
            UIForwardEvents fe = box.gameObject.AddComponent<UIForwardEvents>();

            if (!this.letTouchFallThrough && box.gameObject != this.gameObject)
            {
                fe.onClick = true;
                fe.onDrag = true;
                fe.target = this.gameObject;
            }
            else
            {
                SVDismissDialogOnTap ftie = box.gameObject.AddComponent<SVDismissDialogOnTap>();
                ftie.Dialog = this.gameObject;
                ftie.isStrict = true;

                fe.onPress = true;

                if (UICamera.fallThrough != null)
                {
                    fe.target = UICamera.fallThrough;
                }
            }
        }
    }

    // This function is here just so NGUI finds it.
    // It redirects to CloseDialog.
    private void OnClick()
    {
        this.CloseDialog();
    }

    // This function is here just so NGUI finds it.
    // It redirects to CloseDialog.
    // OnDrag might be called by NGUI in Editor even if the dialog is already destroyed. So do a tiny sanity check here.
    private void OnDrag()
    {
        if (this != null && this.gameObject != null)
        {
            this.CloseDialog();
        }
    }

    // Adds a box collider that covers all the visible area of the screen.
    protected virtual BoxCollider AddFullScreenCollider(bool force = false)
    {
        BoxCollider c;

        // Dialogs carrying PlayerSettingsDialog get the collider on their own object; any other
        // dialog needs a dialogContainer to parent it.
        if (GetComponent<PlayerSettingsDialog>() == null)
        {
            c = NGUITools.AddChild<BoxCollider>(this.dialogContainer);
        }
        else
        {
            c = NGUITools.AddChild<BoxCollider>(this.gameObject);
        }

        // c.depth is useless from here, apparently.
        UIFullScreenWidget fsw = c.gameObject.AddComponent<UIFullScreenWidget>();
        // The full-screen widget resizes the box collider to the screen; depth -10 sits below the
        // scrim's -1.
        fsw.autoResizeBoxCollider = true;
        fsw.depth = -10;

        return c;
    }

    public void DisableDialog()
    {
        if (this.dialogContainer != null)
        {
            // Disables every collider under the container, including the full-screen collider when
            // it lives there, so nothing reacts to touches while the dialog closes.
            Collider[] colliders = this.dialogContainer.GetComponentsInChildren<Collider>();

            foreach (Collider collider in colliders)
            {
                if (collider != null)
                {
                    collider.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Set on the first CloseDialog call and cleared only by UnhideDialog.
    /// </summary>
    public bool IsClosing { get; protected set; }

    public void CloseDialog(bool isCancel = false, bool immediately = false)
    {
        // Unity's overloaded equality treats a destroyed component as null, so late calls on a
        // destroyed dialog do nothing.
        if (this == null || this.gameObject == null)
        {
            return;
        }

        // The sound, collider lockout and notifications run once per close; OnDialogClosing
        // reaches every script on the object through SendMessage before the static event fires.
        if (!this.IsClosing)
        {
            this.IsClosing = true;

            if (closeSoundId != string.Empty)
            {
                SVEngineNotifications.RaiseSound(closeSoundId);
            }

            if (this.SwallowTouchesDuringClose)
            {
                this.DisableDialog();
            }

            this.gameObject.SendMessage("OnDialogClosing", SendMessageOptions.DontRequireReceiver);

            if (SVDialog._onDialogClosing != null)
            {
                SVDialog._onDialogClosing(this, isCancel);
            }

            // Removal is immediate when asked or when the close style is Immediate; otherwise it
            // follows the clip coroutine, or else a close tween that removes the dialog at its
            // end.
            if (immediately || this.CloseTransitionStyle == UITransitionStyle.Immediate)
            {
                SVUIManager.Instance.RemoveDialog(this, isCancel);
            }
            else if (this.AnimateOnClose)
            {
                SVUIManager.Instance.StartCoroutine(AnimateClose(isCancel));
            }
            else
            {
                this.TweenOut(isCancel);
            }
        }
        else if (immediately)
        {
            // A repeat call with immediately set removes the dialog now, without waiting for the
            // close animation or tween already running.
            SVUIManager.Instance.RemoveDialog(this, isCancel);
        }
    }

    /// <summary>
    /// Runs on SVUIManager's coroutine host and waits the clip's length before removal; with
    /// neither clip present it falls straight through and removes the dialog on the first step,
    /// which StartCoroutine runs at once.
    /// </summary>
    private System.Collections.IEnumerator AnimateClose(bool isCancel)
    {
        string animName = dialogIdentifier + "_Out";

        if (this.GetComponent<Animation>() && this.GetComponent<Animation>()[animName])
        {
            AnimationState outState = GetComponent<Animation>()[animName];
            this.GetComponent<Animation>().Play(animName);

            yield return new WaitForSeconds(outState.length);
        }
        else if (this.GetComponent<Animation>() && this.GetComponent<Animation>()[DefaultOutAnimName])
        {
            AnimationState outState = GetComponent<Animation>()[DefaultOutAnimName];
            this.GetComponent<Animation>().Play(DefaultOutAnimName);

            yield return new WaitForSeconds(outState.length);
        }


        SVUIManager.Instance.RemoveDialog(this, isCancel);
    }

    protected virtual ZTween.Sequence TweenIn()
    {
        // A Default style and Auto anchors defer to SVUIManager: with OpenStartScreenAnchor Auto
        // and the manager's DialogOpenStartScreenAnchor Top, the dialog starts from Top.
        UITransitionStyle transitionStyle = this.OpenTransitionStyle == UITransitionStyle.Default
            ? SVUIManager.Instance.DialogOpenTransition
            : this.OpenTransitionStyle;

        UIScreenAnchor startAnchor = this.OpenStartScreenAnchor == UIScreenAnchor.Auto
            ? SVUIManager.Instance.DialogOpenStartScreenAnchor
            : this.OpenStartScreenAnchor;

        UIScreenAnchor endAnchor = this.OpenEndScreenAnchor == UIScreenAnchor.Auto
            ? SVUIManager.Instance.DialogOpenEndScreenAnchor
            : this.OpenEndScreenAnchor;

        return TweenIn(this.gameObject, transitionStyle, startAnchor, endAnchor);
    }

    protected virtual ZTween.Sequence TweenOut(bool isCancel)
    {
        UITransitionStyle transitionStyle = this.CloseTransitionStyle == UITransitionStyle.Default
            ? SVUIManager.Instance.DialogCloseTransition
            : this.CloseTransitionStyle;

        UIScreenAnchor endAnchor = this.CloseEndScreenAnchor == UIScreenAnchor.Auto
            ? SVUIManager.Instance.DialogCloseEndScreenAnchor
            : this.CloseEndScreenAnchor;

        ZTween.Sequence sequence = TweenOut(this.gameObject, transitionStyle, endAnchor);

        // This zero-length step follows the move and scale group, so RemoveDialog waits for the
        // close tween to end.
        sequence.WaitFor(0.0f, (data) =>
            {
                SVUIManager.Instance.RemoveDialog(this, isCancel);
            });

        return sequence;
    }

    public static ZTween.Sequence TweenIn(GameObject target)
    {
        // Zoom with no anchors: the target only scales up from 0.01 in place, using the manager's
        // ease and duration unless its SVDialog overrides them.
        return TweenIn(target, UITransitionStyle.Zoom, UIScreenAnchor.None, UIScreenAnchor.None);
    }

    private static ZTween.Sequence TweenIn(GameObject target, UITransitionStyle transitionStyle, UIScreenAnchor startAnchor, UIScreenAnchor endAnchor)
    {
        // Ease and duration come from SVUIManager unless the dialog sets
        // overrideDefaultOpenTransitionSettings, which OpenDialog also forces for animated
        // dialogs.
        SVDialog dialog = target.GetComponent<SVDialog>();
        EaseType easeType = SVUIManager.Instance.DialogOpenEase;
        float duration = SVUIManager.Instance.DialogOpenDuration;

        // Let's see if the dialog came with its own settings.
        if (dialog != null && dialog.overrideDefaultOpenTransitionSettings)
        {
            easeType = dialog.openEaseType;
            duration = dialog.openDuration;
        }

        ZTween.Sequence seq = ZTween.CreateSequence(true);
        ZTween.Group group = seq.AddGroup();

        // The start anchor places the target at once; only the move to the end anchor is tweened.
        if (startAnchor != UIScreenAnchor.None)
        {
            Vector3 offsetStart = Vector3.zero;

            // If there is a dialog, we use its size.
            if (dialog != null)
            {
                Vector3 hitZone = dialog.hitZone;
                Vector3 hitZoneOffset = dialog.hitZoneOffset;

                // Start offsets point away from the screen centre by half the hit zone plus its
                // offset; with hitZone (400, 300), a zero offset and Top, y is +150. Any other
                // anchor keeps a zero offset.
                switch (startAnchor)
                {
                    case UIScreenAnchor.Top:
                        offsetStart.y = (hitZone.y * 0.5f) + hitZoneOffset.y;
                        break;

                    case UIScreenAnchor.Right:
                        offsetStart.x = (hitZone.x * 0.5f) + hitZoneOffset.x;
                        break;

                    case UIScreenAnchor.Bottom:
                        offsetStart.y = -(hitZone.y * 0.5f) - hitZoneOffset.y;
                        break;

                    case UIScreenAnchor.Left:
                        offsetStart.x = -(hitZone.x * 0.5f) - hitZoneOffset.x;
                        break;
                }
            }

            Vector3 startPosition = SVUIManager.Instance.GetWorldPositionForScreenAnchor(startAnchor, offsetStart);
            startPosition.z = target.transform.position.z; // We don't touch the depth.
            target.transform.position = startPosition;
        }

        if (endAnchor != UIScreenAnchor.None)
        {
            Vector3 offsetEnd = Vector3.zero;

            if (dialog != null)
            {
                Vector3 hitZone = dialog.hitZone;
                Vector3 hitZoneOffset = dialog.hitZoneOffset;

                // End offsets use the opposite signs and pull inward; with the same numbers and
                // Top, the centre lands 150 below the anchor point.
                switch (endAnchor)
                {
                    case UIScreenAnchor.Top:
                        offsetEnd.y = -(hitZone.y * 0.5f) - hitZoneOffset.y;
                        break;

                    case UIScreenAnchor.Right:
                        offsetEnd.x = -(hitZone.x * 0.5f) - hitZoneOffset.x;
                        break;

                    case UIScreenAnchor.Bottom:
                        offsetEnd.y = (hitZone.y * 0.5f) + hitZoneOffset.y;
                        break;

                    case UIScreenAnchor.Left:
                        offsetEnd.x = (hitZone.x * 0.5f) + hitZoneOffset.x;
                        break;
                }
            }

            Vector3 endPosition = SVUIManager.Instance.GetWorldPositionForScreenAnchor(endAnchor, offsetEnd);
            endPosition.z = target.transform.position.z; // We don't touch the depth, either.

            group.MoveTo(target, endPosition, duration, EaseTypeExt.Convert(easeType));
        }

        // Only Zoom shrinks the start scale; every style still tweens the scale to one.
        if (transitionStyle == UITransitionStyle.Zoom)
        {
            // We start really small.
            target.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        }

        group.ScaleTo(target, Vector3.one, duration, EaseTypeExt.Convert(easeType));

        // Runs after the group finishes and raises finish-opening, which enables the full-screen
        // collider that OpenDialog set up.
        seq.WaitFor(0.0f, (data) =>
            {
                RaiseDialogFinishOpening(dialog);
            });

        return seq;
    }

    public static ZTween.Sequence TweenOut(GameObject target)
    {
        // Zoom with no anchor: shrinks the target to 0.01 in place.
        return TweenOut(target, UITransitionStyle.Zoom, UIScreenAnchor.None);
    }

    private static ZTween.Sequence TweenOut(GameObject target, UITransitionStyle transitionStyle, UIScreenAnchor endAnchor)
    {
        SVDialog dialog = target.GetComponent<SVDialog>();
        EaseType easeType = SVUIManager.Instance.DialogCloseEase;
        float duration = SVUIManager.Instance.DialogCloseDuration;

        if (dialog != null && dialog.overrideDefaultCloseTransitionSettings)
        {
            easeType = dialog.closeEaseType;
            duration = dialog.closeDuration;
        }

        ZTween.Sequence seq = ZTween.CreateSequence(true);
        ZTween.Group group = seq.AddGroup();

        if (endAnchor != UIScreenAnchor.None)
        {
            Vector3 offsetEnd = Vector3.zero;

            if (dialog != null)
            {
                Vector3 hitZone = dialog.hitZone;
                Vector3 hitZoneOffset = dialog.hitZoneOffset;

                // Uses the same outward signs as the open start offsets, so the dialog ends beyond
                // the anchored edge; Left with a hit zone width of 400 gives x -200.
                switch (endAnchor)
                {
                    case UIScreenAnchor.Top:
                        offsetEnd.y = (hitZone.y * 0.5f) + hitZoneOffset.y;
                        break;

                    case UIScreenAnchor.Right:
                        offsetEnd.x = (hitZone.x * 0.5f) + hitZoneOffset.x;
                        break;

                    case UIScreenAnchor.Bottom:
                        offsetEnd.y = -(hitZone.y * 0.5f) - hitZoneOffset.y;
                        break;

                    case UIScreenAnchor.Left:
                        offsetEnd.x = -(hitZone.x * 0.5f) - hitZoneOffset.x;
                        break;
                }
            }

            Vector3 endPosition = SVUIManager.Instance.GetWorldPositionForScreenAnchor(endAnchor, offsetEnd);
            endPosition.z = target.transform.position.z; // We don't touch the depth.

            group.MoveTo(target, endPosition, duration, EaseTypeExt.Convert(easeType));
        }

        // Styles other than Zoom leave the scale unchanged on close.
        if (transitionStyle == UITransitionStyle.Zoom)
        {
            // We end really small.
            group.ScaleTo(target, Vector3.one * 0.01f, duration, EaseTypeExt.Convert(easeType));
        }

        return seq;
    }

    private string GetStatName()
    {
        // A null or empty statName falls back, so a dialog with dialogIdentifier DefaultDialog
        // logs as DefaultDialog.
        return !String.IsNullOrEmpty(this.statName) ? this.statName : this.dialogIdentifier;
    }

    /// <summary>
    /// Parent of the scrim and usually of the full-screen collider, and the object that HideDialog
    /// and UnhideDialog move.
    /// </summary>
    [HideInInspector]
    public GameObject dialogContainer;

    /// <summary>
    /// Static callback that OnDestroy invokes with the destroyed dialog.
    /// </summary>
    public static Action<SVDialog> OnDialogDestroyed;

    /// <summary>
    /// Read by IsFtueEnabled, so setting it marks this object and every descendant.
    /// </summary>
    public bool ftueEnabled;

    public string statName;
    public bool logOpenStat;
    public bool logCloseStat;
}
