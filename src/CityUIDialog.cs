/*
 * Extends SVDialog with configurable open and close animations, an optional modal background and
 * an optional blurred backdrop. Awake subscribes two handlers to DialogFinishOpening and
 * DialogClosing; they show the blur when this dialog finishes opening and hide it when it starts
 * closing, and each unsubscribes itself after its first match. TweenIn and TweenOut build either a
 * UISimpleTweenerGroup animation or a ZTween move and scale sequence, and store it in
 * _activeTweener so the next transition can reset it. Subclasses hook in through DialogAwake,
 * DialogStart, DialogDestroyed and the finished-opening and finished-closing callbacks rather than
 * through the Unity messages.
 */
using UnityEngine;
using Wellezo.Dravalin;

public class CityUIDialog : SVDialog
{
	[SerializeField] protected bool _showModalBackground = false;
	/// <summary>
	/// When set, AddFullScreenCollider adds a CityUIRefreshBoxColliderOnResize component next to
	/// the full-screen collider.
	/// </summary>
	[SerializeField] protected bool _forceModalWhileOpening = false;
	[SerializeField] protected bool _blurBackground = false;
	/// <summary>
	/// Depth used for every local position these transitions assign, so the dialog keeps its z
	/// while sliding in or out.
	/// </summary>
	[SerializeField] protected float _customZPosition = 0f;

	public bool useUISimpleTweener = false;
	[SerializeField] protected UISimpleTweenerGroup _onOpenTweeners = null;
	[SerializeField] protected UISimpleTweenerGroup _onCloseTweeners = null;
	/// <summary>
	/// The transition currently running; TweenIn and TweenOut reset and clear it first, so an
	/// unfinished open does not keep moving the object under a close.
	/// </summary>
	protected ZTween.Sequence _activeTweener = null;

	/* 	==== Critical point to note
	    Order of events and some lifetime business
	     Awake()				Core mono awake function
	     DialogAwake()			Override this instead of Awake so we can ensure all CityUI dialogs
	     						have their base class initialized.

		 Start()				Core mono start function
		 DialogStart()			Override this to begin the dialog informally

		 Update()				Core mono update function
		 OnDestroy()			Core mono destroy function

		Core cleanup code is called in OnDestroy(). Attaching to the cleanup is not as clean as we'd like
		because code in OnDestroy() may produce incorrect results depending on various lifetime states of 
		the dialog and it's components. DialogDestroyed() is intended to mitigate this. Within DialogDestroyed()
		it is safe to query the state of monos/components.
	*/

	protected virtual void Awake()
	{
		// Only non-modal dialogs get the background here; OnOpenModal adds one as well whenever it
		// is called.
		if (!isModal && _showModalBackground)
		{
			UIPrefabHelper.AddModalBackground(this);
		}

		// Both handlers compare the dialog argument with this, because these events can also
		// report other dialogs.
		DialogFinishOpening += HandleDialogFinishOpening;
		DialogClosing += HandleDialogClosing;
		
		hitZone = Vector2.zero;
		hitZoneOffset = Vector2.zero;
		
		// The hit zone and its offset are zeroed before DialogAwake, so values a subclass sets
		// there are kept.
		DialogAwake();
	}
	
	protected virtual void DialogAwake()
	{
	}

	protected void Start()
	{
		DialogStart();
	}

	protected virtual void DialogStart()
	{
	}
	
	protected override void OnDestroy()
	{
		// DialogDestroyed runs first, while the handlers are still attached and before CloseDialog
		// and the base cleanup.
		DialogDestroyed();
		
		DialogFinishOpening -= HandleDialogFinishOpening;
		DialogClosing -= HandleDialogClosing;

		// A dialog that is destroyed while not already closing is still closed here, except while
		// the application is quitting.
		if (!IsClosing && !DRAVALINComponent.isApplicationQuitting)
		{
			CloseDialog(false);
		}
		
		base.OnDestroy();
	}

	protected virtual void DialogDestroyed()
	{
	}

	private void HandleDialogFinishOpening(SVDialog dialog)
	{
		if (dialog == this)
		{
			if (_blurBackground)
			{
				UIBlurManager.Instance.ShowBlurredBackground();
			}

			// Unsubscribing on the first match shows the blur at most once for this subscription.
			DialogFinishOpening -= HandleDialogFinishOpening;
		}
	}

	private void HandleDialogClosing(SVDialog dialog, bool cancelled)
	{
		if (dialog == this)
		{
			if (_blurBackground)
			{
				UIBlurManager.Instance.HideBlurredBackground();
			}

			DialogClosing -= HandleDialogClosing;
		}
	}
	
	protected override void OnOpenModal()
	{
		if (_showModalBackground)
		{
			UIPrefabHelper.AddModalBackground(this);
		}
	}

	protected override ZTween.Sequence TweenIn()
	{
		if(_activeTweener != null)
		{
			_activeTweener.Reset();
			_activeTweener = null;
		}

		if(useUISimpleTweener && _onOpenTweeners != null)
		{
			// On this path the group raises the finish-opening event itself when it ends, and
			// OnDialogFinishedOpening is not called.
			_activeTweener = _onOpenTweeners.DoTween(
				delegate {
					SVDialog.RaiseDialogFinishOpening(this);
				}
			);
			return _activeTweener;
		}
		else
		{
			UITransitionStyle transition = OpenTransitionStyle == UITransitionStyle.Default ? SVUIManager.Instance.DialogOpenTransition : OpenTransitionStyle;
			UIScreenAnchor startPosition = OpenStartScreenAnchor == UIScreenAnchor.None ? SVUIManager.Instance.DialogOpenStartScreenAnchor : OpenStartScreenAnchor;
		
			if (transition == UITransitionStyle.FTUEZoom)
			{
				// The FTUEZoom style runs TweenInFTUE by name after 0.01 s, and returns null so no
				// sequence is tracked for it.
				Invoke("TweenInFTUE", 0.01f);
				return null;
			}
			
			if (startPosition != UIScreenAnchor.None)
			{
				// The start point is twice the anchor position: an anchor at (0, 400) starts the
				// dialog at (0, 800, _customZPosition), and the group then moves it back to the
				// centre.
				Vector3 position = UIHelper.PositionForScreenAnchor(startPosition) * 2.0f;
				position.z = _customZPosition;
				gameObject.transform.localPosition = position;
			}
			EaseType easeType = SVUIManager.Instance.DialogOpenEase;
			float transitionDuration = SVUIManager.Instance.DialogOpenDuration;
			// The per-dialog ease and duration replace the manager defaults only when the override
			// flag is set.
			if (overrideDefaultOpenTransitionSettings)
			{
				easeType = openEaseType;
				transitionDuration = openDuration;
			}

			ZTween.Sequence sequence = ZTween.CreateSequence();
			_activeTweener = sequence;
			ZTween.Group seq = sequence.AddGroup();

			Vector3 defaultPosition = new Vector3(0.0f, 0.0f, _customZPosition);
			seq.LocalMoveTo(	gameObject,
								defaultPosition,
								transitionDuration,
								easeType.Convert(),
								0f);

			if (transition == UITransitionStyle.Zoom)
			{
				// Zoom starts from 1% scale and grows in the same group as the move, with the same
				// duration, so both end together.
				gameObject.transform.localScale = Vector3.one * 0.01f;
				seq.ScaleTo(	gameObject,
								Vector3.one,
								transitionDuration,
								easeType.Convert(),
								0f);
			}
			else
			{
				// Other styles reset the scale to one, which undoes any shrink left by an earlier
				// zoom-out.
				gameObject.transform.localScale = Vector3.one;
			}

			// A zero-length wait after the group calls DialogFinishedOpening once the move and
			// scale have ended.
			sequence.WaitFor(0f, delegate(object data) { DialogFinishedOpening(); });
			return _activeTweener;
		}
	}

	private void DialogFinishedOpening()
	{
		SVDialog.RaiseDialogFinishOpening(this);
		OnDialogFinishedOpening();
	}

	protected virtual void OnDialogFinishedOpening()
	{
	}

	protected override ZTween.Sequence TweenOut(bool isCancel)
	{
		if(_activeTweener != null)
		{
			_activeTweener.Reset();
			_activeTweener = null;
		}

		if(useUISimpleTweener && _onCloseTweeners != null)
		{
			// On this path the manager removes the dialog when the group ends, and
			// OnDialogFinishedClosing is not called.
			_activeTweener = _onCloseTweeners.DoTween(
				delegate {
					SVUIManager.Instance.RemoveDialog(this, isCancel);
				}
			);
			return _activeTweener;
		}
		else
		{
			UITransitionStyle transition = CloseTransitionStyle == UITransitionStyle.Default ? SVUIManager.Instance.DialogCloseTransition : CloseTransitionStyle;
			UIScreenAnchor endPos = CloseEndScreenAnchor == UIScreenAnchor.None ? SVUIManager.Instance.DialogCloseEndScreenAnchor : CloseEndScreenAnchor;

			// Closing always starts from the centre at the custom depth, wherever the dialog
			// currently sits.
			gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, _customZPosition);
			EaseType easeType = SVUIManager.Instance.DialogCloseEase;
			float transitionDuration = SVUIManager.Instance.DialogCloseDuration;
			if (overrideDefaultCloseTransitionSettings)
			{
				easeType = closeEaseType;
				transitionDuration = closeDuration;
			}

			_activeTweener = ZTween.CreateSequence();
			ZTween.Group seq = _activeTweener.AddGroup();

			// Without an end anchor the dialog is not moved, so only a zoom, if chosen, animates.
			if (endPos != UIScreenAnchor.None)
			{
				Vector3 position = UIHelper.PositionForScreenAnchor(endPos) * 2.0f;
				position.z = _customZPosition;
				seq.LocalMoveTo(	gameObject,
									position,
									transitionDuration,
									easeType.Convert(),
									0f);
			}

			if (transition == UITransitionStyle.Zoom)
			{
				gameObject.transform.localScale = Vector3.one;
				seq.ScaleTo(	gameObject,
								Vector3.one * 0.01f,
								transitionDuration,
								easeType.Convert(),
								0f);
			}
			_activeTweener.WaitFor(0f, delegate(object data) { DialogFinishedClosing(isCancel); });
			return _activeTweener;
		}
	}

	private void DialogFinishedClosing(bool isCancel)
	{
		// The subclass hook runs before the manager removes the dialog.
		OnDialogFinishedClosing(isCancel);
		SVUIManager.Instance.RemoveDialog(this, isCancel);
	}

	protected virtual void OnDialogFinishedClosing(bool isCancel)
	{
	}	
	
	protected override BoxCollider AddFullScreenCollider(bool force)
	{
		BoxCollider collider = base.AddFullScreenCollider(force);
		
		if (_forceModalWhileOpening)
		{
			collider.gameObject.AddComponent<CityUIRefreshBoxColliderOnResize>();
		}
		
		return collider;
	}
}
