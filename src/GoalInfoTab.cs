/*
 * Drives one cell in the goal dialog's tab row, either filled for a live goal or blank for an
 * upcoming story goal or an open bonus slot. InitWithGoal or InitBlank must run first. They set
 * Goal, GoalData, GoalType and the callback that OnClick invokes. SetSelected toggles the per-type
 * selected and unselected visuals chosen in InitWithGoal, and UpdateView refreshes the new badge
 * and collect icon from the goal's seen and finished state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

public class GoalInfoTab : MonoBehaviour
{
	#region Inspector Properties	
	
	[SerializeField]
	protected SVButtonCallDelegate 					_buttonCalllDelegate;
	
	// normal
	[SerializeField]
	protected UILabel 								_progressLabel;
	[SerializeField]
	protected GameObject							_progressContainer;
	[SerializeField]
	protected GameObject 							_collectIcon;
	[SerializeField]
	protected GameObject 							_contentsContainer;
	[SerializeField]
	protected GameObject 							_goalTypeContainer;	
	[SerializeField]
	protected UISprite[] 							_peepSprites;
	[SerializeField]
	protected GameObject							_newBadgeEffect;
	
	[SerializeField]
	protected List<SelectStates>					_selectStates;
	
	// blank
	[SerializeField]
	protected GameObject							_blankSlotContainer;
	[SerializeField]
	protected UILabel 								_blankSlotLabel;
	[SerializeField]
	protected GameObject							_blankSlotSelected;
	#endregion
	
	//----------------------------------------------------------
	#region Properties
	
	public GoalType				GoalType 		{ get; private set; }
	/// <summary>
	/// Set by either Init method; OnClick plays the move sound and calls it only when it is
	/// non-null.
	/// </summary>
	private Action 				_onClickCallback;
	public ProtoGoal 			GoalData 		{ get; private set; }
	public GoalObject 			Goal 			{ get; private set; }
	#endregion
	
	//----------------------------------------------------------
	#region Intance Vars
	
	private SelectStates 			_selectState;
	
	#endregion
	
	#region Init
	public void InitWithGoal(GoalObject goal, Action onClickCallback)
	{
		Goal = goal;
		GoalData = goal.data;
		GoalType = goal.data.goalType;
		_onClickCallback = onClickCallback;
		_buttonCalllDelegate.ButtonCollider.enabled = true;
		_contentsContainer.SetActive(true);
		_blankSlotContainer.SetActive(false);
		
		if (_goalTypeContainer != null)
		{
			// Story goals hide the type badge; other types show it with a label looked up by the
			// type name.
			_goalTypeContainer.SetActive(goal.data.goalType != GoalType.Story);
			
			UILabel containerLabel = _goalTypeContainer.GetComponentInChildren<UILabel>();
			if (containerLabel != null) 
			{
				containerLabel.text = ZLoc.T("Dialogs", "Goals_Type_" + WellezoConvert.ToStringInvariant(goal.data.goalType));
			}
		}
		
		// set unselected and selected containers
		_selectState = _selectStates.Find(x => x.goalType==goal.data.goalType);
		// With no SelectStates entry for this type, the type containers keep their current state
		// and SetSelected only toggles the blank-slot selection object.
		if (_selectState != null)
		{
			foreach (SelectStates selectState in _selectStates)
			{
				if (selectState.container != null)
				{
					selectState.container.SetActive(selectState == _selectState);
				}
			}
		}		
		
		UpdateView();
		
		// A missing peep only logs an error and leaves the sprites as they were.
		ProtoPeep peep = SVProtoDatabase.GetDataByTypeAndId<ProtoPeep>(goal.data.peepID);
		if (peep == null)
		{
			Debug.LogError("null peep for goal " + goal.data.id);
		}
		else if (_peepSprites != null)
		{
			foreach (UISprite peepSprite in _peepSprites)
			{
					UIHelper.SetIcon(peepSprite, peep.iconId);
			}
		}
	}

	/// <summary>
	/// Goal becomes null, so UpdateView does nothing for this tab. A null protoGoal gives the
	/// bonus-return label; otherwise the label shows the proto goal's unlock level.
	/// </summary>
	public void InitBlank(ProtoGoal	protoGoal, Action onClickCallback)
	{
		Goal = null;
		GoalData = protoGoal;
		// Open slots count as Bonus, so sorting places them with the bonus tabs, after any live
		// bonus goals.
		GoalType = protoGoal == null ? GoalType.Bonus : protoGoal.goalType;
		_onClickCallback = onClickCallback;
		_buttonCalllDelegate.ButtonCollider.enabled = true;
		_contentsContainer.SetActive(false);
		_blankSlotContainer.SetActive(true);

		if (_blankSlotLabel != null)
		{
			string slotText = ZLoc.T("Dialogs", "Goals_Return_Slot");
			if (protoGoal != null)
			{
				int unlockLevel = GoalsManager.Instance.GetUnlockLevel(protoGoal);
				slotText = ZLoc.T2("Dialogs", "LevelX", "levelNumber", unlockLevel);
			}
			
			_blankSlotLabel.text = slotText;
		}
	}
	#endregion
	
	//----------------------------------------------------------
	#region Select methods
	
	public void SetSelected(bool isSelected)
	{
		// The type-specific overlays and the blank-slot overlay are toggled independently, so the
		// same call works for filled and blank tabs.
		if (_selectState != null)
		{
			if (_selectState.unselected != null)
			{
				_selectState.unselected.SetActive(!isSelected);
			}
			if (_selectState.selected != null)
			{
				_selectState.selected.SetActive(isSelected);
			}
		}
		if (_blankSlotSelected != null)
		{
			_blankSlotSelected.SetActive(isSelected);
		}
		UpdateView();
	}
	
	#endregion
	
	//----------------------------------------------------------
	#region GUI Events
	
	private void OnClick()
	{
		if (_onClickCallback != null)
		{
			SVEngineNotifications.RaiseSound("sndUIMove");
			_onClickCallback();
		}
		UpdateView();
	}
	#endregion
	
	//----------------------------------------------------------
	#region Public methods
	
	public void UpdateView()
	{
		// For a filled tab, the new badge shows while the goal is unseen and the collect icon once
		// it is finished and seen; the progress container is always hidden.
		if (Goal != null)
		{
			if (_newBadgeEffect != null)
			{
				_newBadgeEffect.SetActive(!Goal.hasBeenSeen);
			}
			if (_collectIcon != null)
			{
				_collectIcon.SetActive(Goal.IsFinished() && Goal.hasBeenSeen);
			}
			if (_progressContainer != null)
			{
				_progressContainer.SetActive(false);
			}
		}
	}

	#endregion
	
	//----------------------------------------------------------
	#region Internal Classes
	
	[Serializable]
	public class SelectStates 
	{
		/// <summary>
		/// Matched against the goal's type: container holds that type's visuals, and unselected and
		/// selected are the overlays SetSelected toggles.
		/// </summary>
		public GoalType goalType;
		public GameObject	container; 
		public GameObject unselected;
		public GameObject selected;
	}
	#endregion
}
