using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Base for a building that shows a tappable pick while visiting a neighbor; derived classes set
/// PickName in Awake and IconName before the pick is first created.
/// </summary>
public class VisitActionBuilding : SVTouchBehavior
{
	private PickData _pickData;
	private PickDisplay _pickDisplay;
	// Set in derived class
	protected string IconName;
	protected string PickName;
	
	protected string BuildingId
	{
		get
		{
			// Empty when the object has no SVEntityId, so tap history lookups then use an empty
			// id.
			string buildingId = string.Empty;
			SVEntityId entityId = gameObject.GetComponent<SVEntityId>();
			
			if (entityId != null)
				buildingId = entityId.Id;
			
			return buildingId;
		}
	}
	
	public void Setup()
	{
		SVTouchDelegate touchDelegate = GetComponent<SVTouchDelegate>();
		TouchAnimation touchAnimation = GetComponent<TouchAnimation>();
		
		// Must be called for clicking to work
		touchDelegate.TouchBehaviors = new List<SVTouchBehavior>{touchAnimation, this};
		touchDelegate.Type = TouchDelegateType.entity;
		touchDelegate.visitEnabled = true;
		touchDelegate.SwallowTaps = true;
		
		// Override the defaults to remove building shake and scale
		touchAnimation.animClip = null;
		touchAnimation.animTarget = null;
		touchAnimation.shouldUseAnim = true;
		touchAnimation.particleOnTouch = null;
	}
	
	public override bool OnTouch(SVGestureEvent gesture)
	{
		if (gesture is SVTapEvent)
		{
			OnTapBuilding();
			return true;
		}
		return false;
	}
	
	private bool isPickVisible = false;
	
	private void OnTapBuilding()
	{
		// Taps are ignored until a pick has been created and is currently meant to be visible.
		if (_pickDisplay != null && isPickVisible)
		{
			UISimpleTweener tweener = _pickData.pick.GetComponentInChildren<UISimpleTweener>();
			if (tweener != null)
				tweener.DoTween(() => PerformAction(), false);
			else
				PerformAction();
		}
	}
	
	protected virtual void PerformAction()
	{
	}
	
	private bool ShouldShowPick(SVGuitarPick pick)
	{
		// Shared logic for showing pick
		if (!SVGuitarPickManager.Instance.PicksVisible)
			return false;
		
		if (!isPickVisible)
			return false;
		
		if (!gameObject.activeSelf)
			return false;
		
		if (NeighborVisitManager.Instance.HasTappedBuilding(SVVisitModeManager.VisitModePlayerId, BuildingId))
			return false;
		
		return true;
	}
	
	public void ShowGuitarPick(bool show)
	{
		// Shared logic for creating pick display and pick data
		isPickVisible = show;
		// Unity's overloaded equality makes this true once the component is destroyed.
		if (this == null) return;
				
		// Hiding a pick that was never created needs no work, so creation is deferred until the
		// first show.
		if (!isPickVisible && _pickDisplay == null)
			return;
						
		// Pick is created only once; later calls just refresh visibility.
		if (_pickDisplay == null && !String.IsNullOrEmpty(PickName))
		{
			_pickDisplay = GetComponent<PickDisplay>();
			_pickData = PickDisplayManager.Instance.GetPickDataByName(PickName);
		
			// Pick created here instead of in pick display because pick
			// depends on building state
			SVGuitarPick pick = SVGuitarPickManager.Instance.SpawnCustomPick(_pickDisplay.gameObject.transform, 10f, (string)null, _pickData.pick.gameObject, true);
			pick.ClickHandler += OnTapBuilding;
			pick.SetItemIcon(IconName);
			// Replaces the template pick with the spawned instance, so later taps tween the
			// spawned one.
			_pickData.pick = pick;
			
			_pickData.shouldShowPick = ShouldShowPick;
			_pickData.visitEnabled = true;
			_pickDisplay.AddPickData(_pickData);
		}
		
		if (_pickDisplay == null)
			return;
		
		// Tells pick display to check shouldShowPick - no point in forcing it to true
		_pickDisplay.UpdatePickShown(false);
	}
}

public class VisitActionFestival : VisitActionBuilding
{
	private const string FestivalPickName = "visitFestival";
	
	private void Awake()
	{
		PickName = FestivalPickName;
	}
	
	private void Update()
	{
		FestivalBuilding festivalBuilding = gameObject.GetComponent<FestivalBuilding>();
		// Update re-evaluates each frame, so the pick follows festival state changes without
		// events.
		FestivalState state = festivalBuilding.festival.State;
		
		switch (state)
		{
			// Do not show for non-interactive states
			case FestivalState.Idle:
			case FestivalState.Complete:
				ShowGuitarPick(false);
				break;
			// Show if we can donate
			case FestivalState.Active:
				// Active festivals show the pick only while some donation is still possible.
				ShowGuitarPick(festivalBuilding.festival.CanDonateAny());
				break;
			default:
				ShowGuitarPick(false);
				break;
		}
	}
	
	protected override void PerformAction()
	{
		FestivalBuilding festivalBuilding = gameObject.GetComponent<FestivalBuilding>();
		FestivalState state = festivalBuilding.festival.State;
		
		switch (state)
		{
			// Show festival entry dialog for all allowed states
			case FestivalState.Idle:
			case FestivalState.Active:
			case FestivalState.Complete:
				FestivalDialog.Open(festivalBuilding.festival);
				break;
		}
	}
}
