/*
 * Shows a character portrait with one of three panels: a narrative message, a goal's tasks and
 * rewards, or a city-name input. Each Init variant fills in content and calls ShowPanel, which
 * activates only the requested panel, plays a show sound and starts that panel's animation. A
 * close click runs a narrative callback and closes, moves a newly seen goal from narrative to
 * info, or just closes. On closing, the goal's peep pick is hidden. If the HUD_Goals flag is set
 * and FTUEComplete is false, the portrait is also detached and flown to the HUD as a doober, which
 * raises PeepDooberFinishedAnimation when it lands.
 */
using UnityEngine;
using System.Collections;

public class PeepDialog : CityUIDialog
{
	[SerializeField] protected UISprite      _peepSprite;
	[SerializeField] protected Transform     _goalTaskCellPrefab;
	[SerializeField] protected UILabel       _narrativeTitle;
	[SerializeField] protected UILabel       _narrativeBody;
	[SerializeField] protected GameObject    _narrativeArrow;
	[SerializeField] protected GameObject    _narrativePanel;
	[SerializeField] protected GameObject    _goalInfoPanel;
	[SerializeField] protected UILabel       _goalInfoTitle;
	[SerializeField] protected CityUIGrid    _goalInfoGrid;
	[SerializeField] protected CityUIGrid    _goalRewardGrid;
	[SerializeField] protected GameObject    _rewardCellPrefab;
	[SerializeField] protected SVButtonCallDelegate _closeButton;
	[SerializeField] protected GameObject    _nameYourCityPanel;
	[SerializeField] protected UIInput       _nameYourCityInputField; 
	[SerializeField] protected GameObject    _peepIconContainer;
	[SerializeField] protected UIRect 		 _contentContainer;
	
	private const string LOC_GOAL_TITLE_SUFFIX = "_Title";
	private const string LOC_GOAL_BODY_SUFFIX  = "_Body";
	/// <summary>
	/// True only between showing a newly seen goal's narrative and the next close click, which then
	/// switches to the goal info panel instead of closing.
	/// </summary>
	private bool _showGoalOnClick;
	private Animation _animation;
	private GoalObject _goal;
	
	private System.Action _narrativeCallback;
	
	/// <summary>
	/// Raised when the portrait doober created in OnDialogClosing finishes its tween to the HUD.
	/// </summary>
	public static event System.Action PeepDooberFinishedAnimation;
	
	/// <summary>
	/// Only the first ShowPanel on this instance plays the initial show sound; later panels play
	/// the "next" sound.
	/// </summary>
	private bool _isFirstDialog = true;
	
	public const string PEEP_DIALOG_ID = "PeepDialog";

	protected override void DialogAwake()
	{
		_narrativePanel.SetActive(false);
		_goalInfoPanel.SetActive(false);
		_nameYourCityPanel.SetActive(false);	
	}
	
	protected override void DialogStart()
	{
		_closeButton.Clicked += OnCloseButtonClicked;

	}
	
	protected override void DialogDestroyed()
	{
		_closeButton.Clicked -= OnCloseButtonClicked;
	}
	
	protected void OnDialogClosing()
	{
		SVSoundManager.Instance.PlaySoundEvent( "sndPeepDialogHide", _peepIconContainer, 0 );
		
		if ( _goal != null )
		{
			GameObject peep = PeepManager.Instance.GetCustomPeep( _goal.data.peepID );
			if ( null != peep )
			{
				PickDisplay pickDisplay = peep.GetComponent<PickDisplay>();
				
				if ( null != pickDisplay )
				{
					pickDisplay.UpdatePickShown( false );
				}
			}
		}
		
		if(SVInventoryManager.Instance.GetCount("Flags","HUD_Goals")>0 && !GoalsManager.Instance.FTUEComplete())
		{
			//peepIconContainer is parented to a LTWidget.  We need to early out it's attachments, and revert to standard transform.
			Vector3 peepPos = _peepIconContainer.transform.position;
			// peepPos is read before the container is unparented. Zeroing localPosition and then
			// clearing the parent would otherwise lose the on-screen spot the doober starts from.
			UIWidget widget = _peepIconContainer.GetComponent<UIWidget>();
			widget.leftAnchor.target = null;
			widget.rightAnchor.target = null;
			widget.topAnchor.target = null;
			widget.bottomAnchor.target = null;
			
			_peepIconContainer.transform.localPosition = Vector3.zero;
			_peepIconContainer.transform.parent = null;
			
			Vector3 viewportPos = UICamera.mainCamera.WorldToViewportPoint(peepPos);
			
			DooberManager.DooberParamsContext context = DooberManager.Instance.GetContextData("Goal", DooberParamsContextName.GOAL_COLLECTION);

			// The doober carries one "Goal" resource along a viewport-to-HUD path that starts at
			// the portrait's former viewport point.
			SVDooberPath path = new SVDooberPath(DooberPathType.VIEWPORT_TO_HUD, viewportPos, Vector3.zero);
			SVDoober doober = SVUIManager.Instance.CreateDooberForResource("Goal", 1, path, 0, 0, context.DooberParams, false);
			
			doober._childContainer = _peepIconContainer;
			// The event is checked for subscribers when the tween completes, so listeners added
			// after closing still receive it.
			doober.LocalDooberToHUDTweenComplete += delegate (SVDoober finishedDoober) {if (PeepDooberFinishedAnimation != null){PeepDooberFinishedAnimation();}};
		}
	}
	
	/// <summary>
	/// Replays the last shown panel's animation when the dialog object is re-enabled. _animation
	/// stays null until a panel has been shown.
	/// </summary>
	void OnEnable()
	{
		if (_animation != null)
			_animation.Play();
	}
	
	/// <summary>
	/// Content is anchored so that it spans 0 to 0.35 of the anchor target, placing the narrative
	/// in the lower band.
	/// </summary>
	public void Init(string peepTitle, string peepMessage, string peepID ="", bool hideTitle = false, System.Action callback = null)
	{
		_contentContainer.gameObject.SetActive(true);
		
		_showGoalOnClick = false;
		
		_narrativeTitle.gameObject.SetActive(!hideTitle);
		
		SetPeep(peepID);
		PopulateNarrative(peepTitle, peepMessage);
		ShowPanel(_narrativePanel);
		
		_contentContainer.topAnchor.relative = 0.35f;
		_contentContainer.bottomAnchor.relative = 0.0f;
		_contentContainer.UpdateAnchors();
		
		// A callback takes effect only once FTUEComplete is true. The close collider is then off
		// for one second, and a later close runs the callback before CloseDialog.
		if (callback != null && GoalsManager.Instance.FTUEComplete())
		{
			// disable the close button
			_closeButton.GetComponent<BoxCollider>().enabled = false;
			
			// set up tween
			_narrativeCallback = callback;
			ZTween.WaitFor(1.0f, delegate (object data)
			{
				// this != null uses Unity's destroyed-object check, so the delayed re-enable is
				// skipped if the dialog was destroyed within that second.
				if (this != null && _closeButton != null)
				{
					// enable close button again
					_closeButton.GetComponent<BoxCollider>().enabled = true;
				}
			}, null);
		}
	}
	
	public void Init(GoalObject goal)
	{
		_contentContainer.gameObject.SetActive(true);
		
		// Text keys are the goal id plus a suffix. For example, id "g1" gives "g1_Title" and
		// "g1_Body".
		string newGoalStartTitle = goal.data.id + LOC_GOAL_TITLE_SUFFIX;
		string newGoalStartBody  = goal.data.id + LOC_GOAL_BODY_SUFFIX;
		
		_goal = goal;
		
		SetPeep(goal.data.peepID);
		PopulateNarrative(LocHelper.TGoals(newGoalStartTitle), LocHelper.TGoals(newGoalStartBody));
		PopulateRewardInfo(goal);
		PopulateGoalInfo(goal.data.id, goal.tasks);
		
		
		
		// On first viewing the goal is marked seen and its narrative is shown first, and the close
		// click then leads to the info panel. Later viewings go straight to the info panel.
		if (!goal.hasBeenSeen)
		{
			goal.hasBeenSeen = true;
			_showGoalOnClick = true;
			ShowPanel(_narrativePanel);
			
			// The arrow stage only moves forward from newHUD, so a stage already in progress
			// is kept.
			if (goal.currentFTUEArrowStage == GoalObject.FTUEArrowStage.newHUD)
			{
				goal.currentFTUEArrowStage = GoalObject.FTUEArrowStage.collectHUD;
			}
		}
		else
		{
			ShowPanel(_goalInfoPanel);
		}
	}
	
	/// <summary>
	/// The name field is limited to 20 characters. Content is anchored to the top band, from 0.65
	/// to 1.0 of the anchor target.
	/// </summary>
	public void InitNameYourCity(string peepID = "", string startingInput = "")
	{
		_contentContainer.gameObject.SetActive(true);
		
		SetPeep(peepID);
		_nameYourCityInputField.label.text = string.Empty;
		_nameYourCityInputField.defaultText = string.Empty;
		_nameYourCityInputField.characterLimit = 20;
		
		ShowPanel(_nameYourCityPanel);
		
		_nameYourCityInputField.value = startingInput;
		_nameYourCityInputField.isSelected = true;
		
		_contentContainer.topAnchor.relative = 1.0f;
		_contentContainer.bottomAnchor.relative = 0.65f;
		_contentContainer.UpdateAnchors();
	}
	
	private void SetPeep(string peepID)
	{
		// A null or empty id leaves the current portrait sprite as it is.
		if (! string.IsNullOrEmpty(peepID)) 
		{
			ProtoPeep proto = SVProtoDatabase.GetDataByTypeAndId<ProtoPeep>(peepID);
			UIHelper.SetIcon(_peepSprite, proto.dialogSprite);
		}
	}
	
	private void PopulateNarrative(string peepTitle, string peepMessage)
	{
		_narrativeTitle.text = peepTitle;
		_narrativeBody.text = peepMessage;
	}
	
	private void PopulateGoalInfo(string goalID, GoalsTask[] goalTasks)
	{
		string goalTitle = goalID + LOC_GOAL_TITLE_SUFFIX;
		
		_goalInfoTitle.text = LocHelper.TGoals(goalTitle);
		
		foreach (GoalsTask task in goalTasks)
		{
			GameObject tGameobject = NGUITools.AddChild(_goalInfoGrid.gameObject, _goalTaskCellPrefab.gameObject);
			GoalsTaskCell tCell = tGameobject.GetComponent<GoalsTaskCell>();
			tCell.Init(task);
		}
		// The grid is repositioned one frame after the task cells are added, because the coroutine
		// yields once first.
		StartCoroutine(DelayedGridReposition(_goalInfoGrid));
	}
	
	private void PopulateRewardInfo(GoalObject goal)
	{
		ProtoItemAmount[] rewards = goal.GetRewards();
		
		// A goal with a null reward array leaves the reward grid untouched.
		if (rewards == null) return;
		
		for (int i = 0; i < rewards.Length; i++)
		{
			UIGridCellWidget wrapper = NGUITools.AddChild<UIGridCellWidget>(_goalRewardGrid.gameObject);
			// Each reward display sits inside its own grid cell wrapper with 20,20 buffers, and
			// that wrapper is registered as the display's container widget.
			wrapper.SetBufferSizes(20, 20);

			GameObject rewardCell = NGUITools.AddChild(wrapper.gameObject, _rewardCellPrefab);
			GenericCostDisplay costDisplay = rewardCell.GetComponent<GenericCostDisplay>();
			costDisplay.SetContainerWidget(wrapper);
			costDisplay.InitWithCost(rewards[i]);
		}
	}
	
	private void ShowPanel(GameObject panelToShow)
	{
		_narrativePanel.SetActive(_narrativePanel == panelToShow);
		_goalInfoPanel.SetActive(_goalInfoPanel == panelToShow);
		_nameYourCityPanel.SetActive(_nameYourCityPanel == panelToShow);
		
		
		if(_isFirstDialog)
		{
			SVSoundManager.Instance.PlaySoundEvent( "sndPeepDialogShow", _peepIconContainer, 0 );
			_isFirstDialog = false;
		}
		else
		{
			SVSoundManager.Instance.PlaySoundEvent( "sndPeepDialogShowNext", _peepIconContainer, 0 );
		}
		
		AnimInPanel(panelToShow);
	}
	
	private void OnCloseButtonClicked(object sender, System.EventArgs e)
	{
		// The narrative callback takes precedence over the goal-step flag. A callback dialog
		// therefore always closes on the first click.
		if (_narrativeCallback != null)
		{
			_narrativeCallback();
			CloseDialog();
		}
		else if (_showGoalOnClick)
		{
			_showGoalOnClick = false;
			ShowPanel(_goalInfoPanel);
		}
		else
		{
			CloseDialog();
		}
	}
	
	private void AnimInPanel(GameObject panelObject)
	{
		_animation = panelObject.GetComponent<Animation>();
		
		if (_animation != null)
		{
			_animation.Play();
		}
	}
	
	private IEnumerator DelayedGridReposition(UIGrid grid)
	{
		yield return 0;
		grid.Reposition();
	}
	
	public void OnTextInputSubmitted()
	{
		string playerCityName = _nameYourCityInputField.value;
		// Names are trimmed before checking, so "  Town " is saved as "Town". A whitespace-only
		// name keeps focus on the field instead of closing.
		playerCityName = playerCityName.Trim();
		
		if (!string.IsNullOrEmpty(playerCityName))
		{
			PlayerManager.Instance.SetCityName(playerCityName);
			CloseDialog();
		}
		else
		{
			_nameYourCityInputField.isSelected = true; 
		}
	}

}
