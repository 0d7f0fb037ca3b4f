using UnityEngine;

/// <summary>
/// A placement state: an entity is being placed or moved. Gestures go to the placement
/// delegator first, then to the city camera. Entering and leaving any placement state is
/// announced through EnterMoveState and ExitMoveState.
/// </summary>
public partial class MoveState : SVGameState
{
	public delegate void MoveStateHandler(MoveState moveState);

	public static event MoveStateHandler EnterMoveState;
	public static event MoveStateHandler ExitMoveState;

	/// <summary>The HUD the placement controller shows while placing.</summary>
	public GameObject PlacementHudPrefab;

	public override void OnEnterState()
	{
		base.OnEnterState();
		MoveStateHandler handler = EnterMoveState;
		if (handler != null)
		{
			handler(this);
		}
	}

	public override void OnExitState()
	{
		base.OnExitState();
		MoveStateHandler handler = ExitMoveState;
		if (handler != null)
		{
			handler(this);
		}
	}

	public override bool HandleGesture(SVGestureEvent gesture)
	{
		AddPlacementListener();
		AddListener(CityCameraController.MainGameCamera);
		return base.HandleGesture(gesture);
	}

	/// <summary>Puts the placement delegator first in the chain (MoveState.Placement.cs).</summary>
	partial void AddPlacementListener();
}
