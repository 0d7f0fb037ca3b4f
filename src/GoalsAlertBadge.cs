/*
 * Shows at most one of three badges (new, progress, completed) with an in-tween and animation,
 * then waits on a condition in a coroutine and fades the badge out with the out-tween. After the
 * fade, GoalsManager state decides whether a completed or new badge replaces it. Completed
 * outranks new, and both outrank progress, so a lower request is ignored while a higher badge is
 * showing. ShowBadge first cancels running tweens and coroutines, so a newer request always takes
 * over from a pending fade-out.
 */
using UnityEngine;
using System.Collections;
using Wellezo.Dravalin.ZLocalization;

//The new, progress, etc. badges that appear on the GoalsButton
public class GoalsAlertBadge : MonoBehaviour 
{
	#region Serialized vars
	[SerializeField]
	protected GameObject _newBadge = null;
	[SerializeField]
	protected Animation _newAnimation = null;
	[SerializeField]
	protected UILabel _newLabel = null;
	[SerializeField]
	protected GameObject _progressBadge = null;
	[SerializeField]
	protected Animation _progressAnimation = null;
	[SerializeField]
	protected UILabel _progressLabel = null;
	[SerializeField]
	protected GameObject _completedBadge = null;
	[SerializeField]
	protected Animation _completedAnimation = null;
	[SerializeField]
	protected UILabel _completedLabel = null;
	[SerializeField]
	protected UISimpleTweenerGroup _tweenGroupIn = null;
	[SerializeField]
	protected UISimpleTweenerGroup _tweenGroupOut = null;
	#endregion
		
	#region MonoBehavior Methods
	/// <summary>
	/// Badges start hidden and only the labels are filled in here; nothing appears until a Show
	/// method is called.
	/// </summary>
	private void Start()
	{
		HideAllBadges();
		
		if (_newLabel != null)
			_newLabel.text = ZLoc.T2("Dialogs", "New!");
		
		if (_progressLabel != null)
			_progressLabel.text = ZLoc.T2("Dialogs", "Progress!");
		
		if (_completedLabel != null)
			_completedLabel.text = ZLoc.T2("Dialogs", "Completed!");
	}
	#endregion
	
	#region Public methods
	public void ShowNew()
	{
		// While the completed badge shows, a new request is dropped; the completed fade-out can
		// still bring up the new badge through HideAndCheckForReplacementBadge.
		if (_completedBadge.activeSelf)
			return;
		
		System.Action postTweenRoutine = () => { 
			// Unity cannot start a coroutine on an inactive object, so the fade-out wait is
			// skipped and the badge stays until the next show or hide call.
			if (gameObject.activeInHierarchy)
				StartCoroutine(FadeOutAfterNew()); 
		};
		
		ShowBadge(_newBadge, _newAnimation, true, postTweenRoutine);
	}
	
	public void ShowProgress()
	{
		if (_newBadge.activeSelf || _completedBadge.activeSelf)
			return;
		
		System.Action postTweenRoutine = () => { 
			if (gameObject.activeInHierarchy)
				StartCoroutine(FadeOutAfterProgress()); 
			};
		
		ShowBadge(_progressBadge, _progressAnimation, true, postTweenRoutine);
	}
	
	public void ShowCompleted()
	{
		System.Action postTweenRoutine = () => { 
			if (gameObject.activeInHierarchy)
				StartCoroutine(FadeOutAfterCompleted()); 
		};

		ShowBadge(_completedBadge, _completedAnimation, true, postTweenRoutine);
	}

	public void HideCompleted()
	{
		OnBadgeCompleted();
	}
		
	private void ShowBadge(GameObject gameObjectToShow, Animation animationToPlay = null, bool playTween = true, System.Action PostTweenRoutine = null)
	{
		if (_tweenGroupIn.IsAnyTweening)
			_tweenGroupIn.KillTweens();
		
		if (_tweenGroupOut.IsAnyTweening)
			_tweenGroupOut.KillTweens();
		
		// Stops a previous badge's fade-out wait so it cannot hide the badge shown here.
		StopAllCoroutines();
		
		// Exactly one of the three badges ends up active, or none if the given object is not one
		// of them.
		_newBadge.SetActive(_newBadge == gameObjectToShow);
		_progressBadge.SetActive(_progressBadge == gameObjectToShow);
		_completedBadge.SetActive(_completedBadge == gameObjectToShow);
		
		if (playTween)
			_tweenGroupIn.DoTween(() => { PlayAnim(animationToPlay); if (PostTweenRoutine != null) PostTweenRoutine(); });
		else
		{
			PlayAnim(animationToPlay);

			if (PostTweenRoutine != null)
				PostTweenRoutine();
		}
	}
			
	public void HideAllBadges()
	{
		_newBadge.SetActive(false);
		_progressBadge.SetActive(false);
		_completedBadge.SetActive(false);
	}
	#endregion
	
	#region Protected & Priavte methods
	private void PlayAnim(Animation animationToPlay)
	{
		// Skipping an animation that is already playing keeps it from restarting when the same
		// badge is shown again.
		if (animationToPlay == null || animationToPlay.isPlaying)
			return;
		
		animationToPlay.Play();
	}
	
	private void StopAnim(Animation animationToStop)
	{
		if (animationToStop == null || !animationToStop.isPlaying)
			return;
		
		animationToStop.Stop();
	}

	private IEnumerator FadeOutAfterNew()
	{
		while(GoalsManager.Instance.IsAGoalNew())
		{
			yield return null;
		}
			
		OnBadgeCompleted();
	}
	
	private IEnumerator FadeOutAfterCompleted()
	{
		while (GoalsManager.Instance.IsAGoalFinished())
		{
			yield return null;
		}
			
		OnBadgeCompleted();
	}
	
	/// <summary>
	/// Unlike the other two waits, which poll GoalsManager, this one ends as soon as the progress
	/// animation stops.
	/// </summary>
	private IEnumerator FadeOutAfterProgress()
	{
		while (_progressAnimation.isPlaying)
		{
			yield return null;
		}
			
		OnBadgeCompleted();
	}
	
	/// <summary>
	/// Animations stop at once, while the badges are hidden only when the out-tween ends.
	/// </summary>
	private void OnBadgeCompleted(bool playTween = true)
	{
		StopAnim(_newAnimation);
		StopAnim(_progressAnimation);
		StopAnim(_completedAnimation);
		
		if (playTween)
			_tweenGroupOut.DoTween(() => { HideAndCheckForReplacementBadge(); });
		else
			HideAndCheckForReplacementBadge();
	}
	
	private void HideAndCheckForReplacementBadge()
	{
		HideAllBadges();
		// Completed is checked before new, so when both hold, the completed badge returns;
		// progress is never restored here.
		if (GoalsManager.Instance.IsAGoalFinished())
		{
			ShowCompleted();
		}
		else if (GoalsManager.Instance.IsAGoalNew())
		{
			ShowNew();
		}
	}
	#endregion
}
