/*
 * Holds the visit HUD's parts. The reward badge starts hidden, and on Start the exit button is
 * wired to NeighborVisitManager.ReturnHome.
 */
using UnityEngine;
using System;

public class VisitHUD : MonoBehaviour
{	
	public SVButtonCallDelegate ExitVisitStateButton;
	public VisitPlayerInfo PlayerInfo;
	public GameObject RewardBadge;

	private void Awake()
	{
		if (RewardBadge != null)
		{
			// VisitState.OnEnterState hides this badge again whenever a visit begins.
			RewardBadge.SetActive(false);
		}
	}

	private void Start()
	{
		if (ExitVisitStateButton != null)
		{
			ExitVisitStateButton.Clicked += OnExitVisitStateButtonClicked;
		}
	}
	
	private void OnExitVisitStateButtonClicked(object sender, EventArgs e)
	{
		ReturnHome();
	}
	
	private void ReturnHome()
	{
	  	NeighborVisitManager.Instance.ReturnHome();
	}
}
