/*
 * A list cell for one goal: shows a collect icon when the goal is finished and a new label while
 * it is unseen, and passes the goal to the handler given in SetGoal when clicked.
 */
using System;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

public class GoalListItem : MonoBehaviour
{
	#region Inspector Properties
	
	[SerializeField]
	protected UILabel _newLabel;
	
	[SerializeField]
	protected UISprite _collectIcon;
	
	[SerializeField]
	protected SVButtonCallDelegate _clickDelegate;
	
	#endregion 
	
	#region Public Methods
	
	public GoalObject _goal { get; private set; }
	
	public void SetGoal(GoalObject goal, Action<GoalObject> onClick)
	{
		// A null goal leaves the previous goal, handler and indicators unchanged.
		if (goal == null)
		{
			return;
		}
		_goal = goal;
		
		_onClickHandler = onClick;
		
		if (null != _collectIcon)
		{ 
			_collectIcon.gameObject.SetActive (goal.IsFinished());
		}
		if (null != _newLabel) 
		{
			_newLabel.gameObject.SetActive(!goal.hasBeenSeen);
		}
		
	}
	
	#endregion
	
	//----------------------------------------------------------
	#region Callbacks
	
	private Action<GoalObject> _onClickHandler;
	
	private void OnClick()
	{
		if (_onClickHandler != null)
		{
			_onClickHandler(_goal);
		}
	}
	#endregion
	
}
