/*
 * Walks the player through stamping roads on each cell of _stampCells in order, with an arrow and
 * a counter on the next cell. After the last cell it confirms the placement and waits for it to
 * complete. The current state must be a StampablePlacementState. Cancel, confirm and hold are
 * disabled, and placement may end only once every cell has been reached. Each NewRoadPlaced event
 * advances to the next cell. OnLeaveNode re-enables cancel, clears the forced position, end rule
 * and finish, and unhooks both events.
 */
using UnityEngine;
using SVSpaceDLL;

public class SEForceStampPlacement : SVSequenceEffect
{
    private const string TAP_COUNT_LOC_KEY = "Goal_0.1_Arrow_TapRoad";

    [SerializeField] protected Vector2i[] _stampCells;
    /// <summary>
    /// This counts cells already targeted, not roads placed, because SetupForce increments it as
    /// soon as it points at a cell.
    /// </summary>
    private int _stampsDone;

    protected override void OnStart()
    {
        base.OnStart();

        StampablePlacementState curState = SVGameStateManager.Instance.CurrentState() as StampablePlacementState;

        if (curState == null)
        {
            Fail("Must be in a StampablePlacementState to force stamp placement!");
            return;
        }
        StampablePlacementController.NewRoadPlaced += OnNewRoadPlaced;
        _stampsDone = 0;
        // Called by hand to target the first cell before any road exists. With an empty
        // _stampCells it goes straight to the confirm path.
        OnNewRoadPlaced();
        PlacementModeDelegator.Instance.SetCancelEnabled(false);
        PlacementModeDelegator.Instance.SetConfirmEnabled(false);
        PlacementModeDelegator.Instance.SetHoldOnGameboardEnabled(false);
        // Example with three cells: the start targets cell 0 (count 1), two placed roads target
        // cells 1 and 2 (count 3), and from then on this returns true.
        PlacementControllerBase.ShouldPlacementEnd = delegate(GameObject selectedEntity, bool confirm){
            return _stampsDone == _stampCells.Length;
        };
    }

    private void OnNewRoadPlaced()
    {
        // This is reached on the first NewRoadPlaced after the last cell was targeted. The
        // position is forced to zero, confirm is enabled, placement is forced to finish and the
        // arrow moves onto the placed entity.
        if (_stampsDone == _stampCells.Length)
        {
            PlacementModeDelegator.Instance.ForcePlacementPosition(Vector3.zero, true);
            PlacementModeDelegator.Instance.SetConfirmEnabled(true);
            GameObject selectedEntity = PlacementModeDelegator.Instance.ForcePlacementFinish(true);
            BouncyArrow.AttachArrow(selectedEntity, BouncyArrow.ArrowDirection.Down, 0f);
            BouncyArrow.CurrentArrow.SetText(null, 0f, 80);
            // Finish waits until the engine reports the placement as done.
            SVEngineNotifications.PlacementDone += OnPlacementDone;
        }
        else
        {
            SetupForce();
            PlacementModeDelegator.Instance.SetConfirmEnabled(false);
        }
    }

    private void OnPlacementDone(GameObject item, bool result)
    {
        PlacementModeDelegator.Instance.SetCancelEnabled(true);
        PlacementModeDelegator.Instance.SetConfirmEnabled(true);
        PlacementModeDelegator.Instance.SetHoldOnGameboardEnabled(true);
        Finish();
    }

    private void SetupForce()
    {
        WorldCellManager instance = WorldCellManager.Instance;
        // Each Vector2i gives x and z as obstruction coordinates of a world cell.
        WorldCell cmdWorldCell = instance.GetWorldCellAtObstructionCoordinates(_stampCells[_stampsDone].x, _stampCells[_stampsDone].z);
        Vector3 cmdPos = instance.GetWorldPosition(cmdWorldCell);
        PlacementModeDelegator.Instance.ForcePlacementPosition(cmdPos, true);
        BouncyArrow.AttachArrowToWorld(cmdPos, BouncyArrow.ArrowDirection.Down, 0f);

        // The counter shows the value before the increment, so the first cell reads 0 of the
        // total.
        BouncyArrow.CurrentArrow.SetText(LocHelper.T2Goals( TAP_COUNT_LOC_KEY, new object[]{"placed", _stampsDone.ToString(), "total", _stampCells.Length.ToString()}), 400f, 80);
        _stampsDone++;
    }

    protected override void OnLeaveNode()
    {
        base.OnLeaveNode();

        PlacementModeDelegator.Instance.SetCancelEnabled(true);
        PlacementModeDelegator.Instance.ForcePlacementPosition(null, false);
        PlacementControllerBase.ShouldPlacementEnd = null;
        PlacementModeDelegator.Instance.ForcePlacementFinish(null);
        StampablePlacementController.NewRoadPlaced -= OnNewRoadPlaced;
        SVEngineNotifications.PlacementDone -= OnPlacementDone;
    }
}
