/*
 * Drives a tappable on-screen marker for a city project that follows a world transform. Init
 * supplies the project, click callback and follow target and chooses the icon. Start reads Project
 * to begin the fill timer or the reminder wait, so Init has to run before Unity calls Start. The
 * check mark refreshes on every resource change, and the marker shows only in PlayState while
 * picks are visible.
 */
using System;
using System.Collections;

using UnityEngine;

using Wellezo.Dravalin.ZLocalization;

public class CityProjectPick : SVGuitarPick
{
	private const int MINUTES_TO_SECONDS = 60;
	private const string DRAINER_ICON_NAME = "icon_drainer";

	[SerializeField] protected CityUIFollowTarget _followTarget;
	[SerializeField] protected SVButtonCallDelegate _hitboxCallDelegate;
	[SerializeField] protected UISprite _iconSprite;
	[SerializeField] protected UISprite _checkSprite;
	[SerializeField] protected UISprite _fillSprite;
	[SerializeField] protected GameObject _backgroundGolden;
	[SerializeField] protected GameObject _backgroundNormal;

    private UnifiedPick _unifiedPick;
	public CityProject Project { get; private set; }
	private System.Action _onClickCallback;
	private bool _usingUnifiedPick;
	private BoxCollider _collider;

    private void Awake()
    {
        if (PickDisplayManager.Instance != null)
        {
            PickDisplayManager.Instance.AddUnregisteredPick(this);
        }

        SVGameState.StateEntered += OnStateEntered;
        SVGameState.StateExited += OnStateExited;

        SVEngineNotifications.ResourceChanged += HandleResourceChanged;

		_unifiedPick = gameObject.GetComponent<UnifiedPick>();
		// This decides once whether SetIcon uses the UnifiedPick; enabling or disabling that
		// component later does not change where icons go.
		_usingUnifiedPick = (_unifiedPick != null && _unifiedPick.enabled);

		_collider = gameObject.GetComponent<BoxCollider>();
    }

	protected override void OnDestroy()
    {
        if (PickDisplayManager.Instance != null)
        {
            PickDisplayManager.Instance.RemoveUnregisteredPick(this);
        }

        SVGameState.StateEntered -= OnStateEntered;
        SVGameState.StateExited -= OnStateExited;

        SVEngineNotifications.ResourceChanged -= HandleResourceChanged;

		_hitboxCallDelegate.Clicked -= OnClicked;

		base.OnDestroy();
    }

    /// <summary>
    /// Entering PlayState shows the pick and enables its collider only when picks are visible,
    /// while leaving PlayState always hides it.
    /// </summary>
    private void OnStateEntered(object sender, SVGameState.GameStateEventArgs e)
    {
        if (sender is PlayState)
        {
			bool visible = SVGuitarPickManager.Instance.PicksVisible;
            gameObject.SetActive(visible);
			_collider.enabled = visible;
        }
    }

    private void OnStateExited(object sender, SVGameState.GameStateEventArgs e)
    {
        if (sender is PlayState)
        {
			gameObject.SetActive(false);
        }
    }

    private void HandleResourceChanged(string inventoryName, string itemName, int amount, int delta, string reason)
    {
        UpdateCheck();
    }

	protected override void Start()
	{
		if (Project != null)
		{
			if (_unifiedPick != null)
			{
				_unifiedPick._cityProject = Project;
			}

			if (Project.State == CityProject.CityProjectState.InProgress)
			{
				StartCoroutine(Timer());
			}

			if (Project.State == CityProject.CityProjectState.Initial &&
				Project.Type == CityProjectType.Timed)
			{
				// For an untouched timed project, the reminder time is the earlier of 3 minutes
				// before self-destruct and 20% of TIMED_EVENT_DURATION before it. With a duration
				// of 3600 s, 720 s before wins over 180 s before, and the wait is measured from
				// SVTime.CurrentTime.
				long SelfDestructTime = Project.SelfDestructTime;

		        if(SelfDestructTime > 0)
				{
					long TimeTilSelfDestruct = SelfDestructTime - 3 * MINUTES_TO_SECONDS;
	                long reminderTime = SelfDestructTime - (long)(0.2 * CityProjectsManager.TIMED_EVENT_DURATION);

	                long toggleTime = Math.Min(TimeTilSelfDestruct, reminderTime);
					StartCoroutine(ToggleReminderAnimation(toggleTime - SVTime.CurrentTime));
				}
			}
		}		
	}

	/// <summary>
	/// Icon priority: a project awaiting completion confirmation shows a check mark, Drainer and
	/// Pushback types get fixed icons, and any other project uses its data's icon name if one is
	/// set.
	/// </summary>
	public void Init(CityProject project, System.Action onClickCallback, Transform followTarget)
	{
		Project = project;
		_onClickCallback = onClickCallback;

		_hitboxCallDelegate.Clicked += OnClicked;
		_followTarget.Target = followTarget;

		if (Project != null)
		{
			if (Project.Data != null)
			{
				if (Project.State == CityProject.CityProjectState.CompleteConfirmation)
				{
					SetIcon("icon_checkMark");
				}
				else if (Project.Type == CityProjectType.Drainer)
				{
					SetIcon(DRAINER_ICON_NAME);
				}
				else if (Project.Type == CityProjectType.Pushback)
				{
					ProtoPushbackCityProject protoEvent = Project.Data as ProtoPushbackCityProject;
						string iconName = null;

						switch (protoEvent.pushbackType)
						{
						case PushbackType.Fire:
							iconName = "icon_cityEvents_fire";
							break;
						case PushbackType.Medical:
							iconName = "icon_cityEvents_hospital";
							break;
						case PushbackType.Police:
							iconName = "icon_cityEvents_Police";
							break;
						case PushbackType.Repair:
							iconName = "icon_cityProjects";
							break;
						}
	
					SetIcon(iconName);
				}
				else if (!string.IsNullOrEmpty(Project.Data.iconName))
				{
					SetIcon(Project.Data.iconName);
				}
				UpdateCheck();
			}
			else
			{
				Debug.LogError("CityProjectPick.Init null Project.Data");
			}			
		}
	}

	private IEnumerator ToggleReminderAnimation(long secondsTilReminder)
	{
		yield return new WaitForSeconds(secondsTilReminder);
	}

	/// <summary>
	/// Animates the fill from 0 to 1 over NORMAL_EVENT_COMPLETION_TIME seconds counted from Start.
	/// At 10 s and 60 fps, each frame adds about 0.0017. The end check reads the fill already
	/// displayed, so the loop stops one frame after a full fill is shown.
	/// </summary>
	private IEnumerator Timer()
	{
		if (_fillSprite != null)
		{
			float amount = 0.0f;
			
			while(true)
			{
				_fillSprite.fillAmount = amount;
				
				yield return null;
				
				amount +=  Time.deltaTime/CityProjectsManager.NORMAL_EVENT_COMPLETION_TIME;
				
				if(_fillSprite.fillAmount >= 1.0f)
				{
					yield break;
				}
			}
		}
	}

	private void SetIcon(string iconName)
	{
		if (_usingUnifiedPick)
		{
			if (Project.Data != null)
			{
				_unifiedPick.SelectItem(iconName);
			}
		}
		else
		{
			UIHelper.SetIcon(_iconSprite, iconName);
		}
	}

	/// <summary>
	/// Only projects still in the Initial state update the check mark. It shows exactly when
	/// IsCompletable returns true, and the sprite is toggled only when its state differs.
	/// </summary>
	private void UpdateCheck()
	{
		if (Project != null && Project.State == CityProject.CityProjectState.Initial)
		{
			bool completable = Project.IsCompletable();
			
			if (_checkSprite != null)
			{
				if (_checkSprite.gameObject.activeSelf != completable)
				{
					_checkSprite.gameObject.SetActive(completable);
				}
			}
			
			if (_unifiedPick != null)
			{
				_unifiedPick.SetCheckMark(completable);
			}
		}
	}

	/// <summary>
	/// Kept empty so this pick does no click work through the base pick's OnClick; taps reach
	/// OnClicked through the hitbox delegate instead.
	/// </summary>
	protected override void OnClick()
    {
    }

	private void OnClicked(object sender, EventArgs e)
	{
		if (_onClickCallback != null)
		{
			_onClickCallback();
		}
	}

	public void SimulateTouch()
	{
		_onClickCallback();
	}
}
