/*
 * Floating pick above a peep that shows a goal's state: a new-goal marker, a reward marker once
 * finished, or a progress bar divided by task count. When the goal id changes, a sequence waits
 * five seconds, switches the displayed state and then fades the container alpha in over FADE_TIME.
 * Updates for the same goal apply immediately. ShowPickImmediately cuts a running sequence short
 * by applying the state at once and starting only the fade. SetProgressBarSegments keeps one fewer
 * segment copy than tasks and rotates each copy's child to mark the divisions.
 */
using UnityEngine;
using System.Collections.Generic;

public class PeepGoalPick : SVGuitarPick
{
	[SerializeField] protected CityUIFollowTarget _followTarget;
	[SerializeField] protected GameObject _newGoalGroup;
	[SerializeField] protected GameObject _rewardGroup;
	[SerializeField] protected GameObject _progressGroup;
	[SerializeField] protected GameObject _pickBackground;
	[SerializeField] protected UISprite   _peepIcon;
	[SerializeField] protected UIProgressBar _progressBar;
	[SerializeField] protected UIProgressBar _progressBarSegment;
	[SerializeField] protected UIWidget   _containerWidget;
	
	[SerializeField] protected float _goalPickYOffset = 50.0f;
	
	/// <summary>
	/// Init seeds this list with the serialized template segment at index 0. Removal stops at index
	/// numSegments, which is at least 1, so the template is never destroyed.
	/// </summary>
	private List<UIProgressBar> _progressBarSegments = new List<UIProgressBar>();
	
	private int _numTasks;
	private string _lastGoalId;
	
	private const float FADE_TIME = 1.5f;
	private const float TIME_BETWEEN_GOALS = 5;
	
	/// <summary>
	/// One sequence is reused for every change; Reset cancels any pending wait or fade before new
	/// steps are queued.
	/// </summary>
	private ZTween.Sequence _fadeInOutSequence = ZTween.CreateSequence(true);
	
	public GoalObject Goal {get; private set;}

	public void Init(GoalObject goal, GameObject peep)
	{
		_progressBarSegments.Add(_progressBarSegment);
	
		_followTarget.UIOffset.y = _goalPickYOffset;
		_followTarget.Target = peep.transform;
	
		name = "GoalPick_"+goal.data.peepID;
		
		ProtoPeep proto = SVProtoDatabase.GetDataByTypeAndId<ProtoPeep>(goal.data.peepID);
		UIHelper.SetIcon(_peepIcon, proto.iconId);
		
		// The container starts fully transparent and becomes visible through the fade queued by
		// UpdatePick.
		_containerWidget.alpha = 0.0f;
		
		UpdatePick(goal);
	}
	
	protected override void OnDestroy()
	{
		if (_fadeInOutSequence != null && _fadeInOutSequence.IsRunning())
		{
			_fadeInOutSequence.Reset();
		}
		
		base.OnDestroy();
	}
	
	public void UpdatePick(GoalObject goal)
	{
		Goal = goal;
		
		// _lastGoalId starts null, so the first goal always takes the delayed path, and so does
		// every later change of id.
		if (Goal.data.id != _lastGoalId)
		{
			_lastGoalId = Goal.data.id;
		
			_fadeInOutSequence.Reset();
			
			((ZTween.SequenceGroupInterface)_fadeInOutSequence).WaitFor(TIME_BETWEEN_GOALS, delegate(object data)
			{
				UpdateActivePick(goal);
			}, null);
			
			((ZTween.SequenceGroupInterface)_fadeInOutSequence).Custom(gameObject, 1.0f, FADE_TIME,
				delegate(GameObject go, object to) { return _containerWidget.alpha; },
				delegate(GameObject go, object from, object to, ZTween.EaseFunction ease, float ratio) { ZTweenUtil.AlphaUpdate(_containerWidget, from, to, ease, ratio); },
				ZTween.Ease.Linear, 0f, null, null);
		}
		else
		{
			UpdateActivePick(goal);
		}
	}
	
	public void ShowPickImmediately()
	{
		if (_fadeInOutSequence.IsRunning())
		{
			_fadeInOutSequence.Reset();
			UpdateActivePick(Goal);
			
			((ZTween.SequenceGroupInterface)_fadeInOutSequence).Custom(gameObject, 1.0f, FADE_TIME,
				delegate(GameObject go, object to) { return _containerWidget.alpha; },
				delegate(GameObject go, object from, object to, ZTween.EaseFunction ease, float ratio) { ZTweenUtil.AlphaUpdate(_containerWidget, from, to, ease, ratio); },
				ZTween.Ease.Linear, 0f, null, null);
		}
	}
	
	private void UpdateActivePick(GoalObject goal)
	{
		_numTasks = goal.tasks.Length;
		
		SetProgressBarSegments(_numTasks);
		
		// In progress means seen and not finished. The new-goal group and the background show for
		// unseen and in-progress goals. A finished seen goal shows only the reward group.
		bool inProgress = goal.hasBeenSeen && !goal.IsFinished();
		
		if (inProgress)
		{
			int numTasksComplete = 0;
			
			for (int i = 0; i < goal.tasks.Length; i++)
			{
				if (goal.tasks[i].Completed)
				{
					numTasksComplete++;
				}
			}
			
			SetProgress(numTasksComplete, _numTasks);
		}
		
		_newGoalGroup.SetActive(!goal.hasBeenSeen ? true : inProgress);
		_rewardGroup.SetActive(goal.IsFinished());
		
		_progressGroup.SetActive(inProgress);
	
		_pickBackground.SetActive(!goal.hasBeenSeen ? true : inProgress);
	}
	
	private void SetProgress(int numTasksComplete, int numTasks)
	{
		// For example, 2 of 5 tasks complete gives 0.4.
		float progress = (float)numTasksComplete/(float)numTasks;
		_progressBar.value = progress;
	}
	
	private void SetProgressBarSegments(int numTasks)
	{
		// Segments divide the bar between tasks, so n tasks need n-1 of them; for example, 4 tasks
		// give 3. With one or zero tasks, all segments are hidden and the list is left unchanged.
		int numSegments = numTasks-1;

		if (numSegments <= 0)
		{
			for (int i = 0; i < _progressBarSegments.Count; i++)
			{
				_progressBarSegments[i].gameObject.SetActive(false);
			}
			
			return;
		}
		else
		{
			for (int i = 0; i < _progressBarSegments.Count; i++)
			{
				_progressBarSegments[i].gameObject.SetActive(true);
			}
		}
	
		//remove
		if (numSegments != _progressBarSegments.Count)  
		{
			if (numSegments < _progressBarSegments.Count)
			{
				// Removes from the end down to index numSegments. For example, with 5 segments and
				// numSegments 3, indices 4 and 3 are destroyed.
				for (int r = _progressBarSegments.Count-1; r > numSegments-1; r--)
				{
					Destroy(_progressBarSegments[r].gameObject);
					_progressBarSegments.RemoveAt(r);
				}
			}
			else //add
			{
				for (int s = _progressBarSegments.Count; s < numSegments; s++)
				{
					GameObject newSegment = (GameObject)Instantiate(_progressBarSegment.gameObject);
					// Every copy is parented under the progress group at the local origin, so only
					// its child's rotation tells the copies apart.
					newSegment.transform.parent = _progressGroup.transform;
					newSegment.transform.localPosition = Vector3.zero;
					newSegment.name = "ProgressBarSegment_"+s;
					_progressBarSegments.Add(newSegment.GetComponent<UIProgressBar>());
				}
			}
		}
	
		for (int i = 0; i < _progressBarSegments.Count; i++)
		{
			float maxRotation = 180.0f;
			float newRotation = maxRotation*_progressBarSegments[i].value;
			// Worked example: with 3 segments whose value is 0, the divisor is 4 and the segments
			// get 45, 90 and 135 degrees, splitting the 180-degree arc evenly. A nonzero value
			// shrinks that arc in proportion, and the angle is applied negated about z.
			float finalRotation = ((maxRotation-newRotation)/(_progressBarSegments.Count+1))*(i+1);

			if (_progressBarSegments[i].transform.childCount > 0)
			{
				_progressBarSegments[i].transform.GetChild(0).localRotation = Quaternion.Euler(0, 0, -finalRotation);
			}
			else
			{
				Debug.LogError("PeepGoalPick progress bar segments must have a child to act as rotator.");
			}
		}
	}
}
