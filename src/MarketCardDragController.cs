/*
 * Lets the player either drag a market card's building icon upward to buy it or scroll the card
 * tray sideways, and decides which on the first drag of each press. A press records the touch
 * point and a plane through it facing the card, and starts a hold timer. The first drag then picks
 * a building drag (steep upward motion, or the hold timer firing) or a tray drag, stored in two
 * flags that every press and release clears. A building drag projects the touch onto the plane,
 * moves the icon and fades the card as it rises. Once it climbs far enough it raises
 * PlacementInitiated and snaps back; a release springs it back instead. Init must run before any
 * press, because OnPress uses the scroll view it stores.
 */
using UnityEngine;
using System.Collections;
using System;

public class MarketCardDragController : MonoBehaviour
{
    [SerializeField]
    protected float _verticalClearanceToBuy = 10;
    [SerializeField][Range(0,90)]
    protected float _horizontalAngleToDrag = 10;
    [SerializeField]
    protected float _holdTimeToDrag = 0.5f;
    [SerializeField]
    protected UIWidget _containerWidget;
    [SerializeField][Range(0, 1)]
    protected float _fadeOutHeightRatio = 0.9f;

    [SerializeField]
    protected CityUI3DModelContainer _buildingIconContainer;
    [SerializeField]
    protected UISimpleTweener _raiseHeightTweener;
    [SerializeField]
    protected UISimpleTweener _increaseScaleTweener;
    [SerializeField]
    protected UISimpleTweener _decreaseScaleTweener;
    [SerializeField]
    protected UISimpleTweener _floatHeightTweener;

    private MarketCard _marketCard;
    private UIScrollView _horizontalScrollView;

    private Plane _dragPlane;
    private Vector3 _lastTouchPos;
    private bool _buildingDragStarted;
    private Vector2 _buildingDragStartOffset;
    private Vector3 _originalBuildingIconPos;
    private Vector3 _lastDragPosition;
    private bool _trayDragStarted;
    private SpringPosition _springPosition;
    private bool _allowBuildingDrag;
    private bool _holding;
    private float _heightWidthRatio;

    public event System.EventHandler DragInitiated;
    public event System.EventHandler PlacementInitiated;

    public float VerticalClearanceToBuy
    {
        get { return _verticalClearanceToBuy; }
    }

    private void Awake()
    {
        _allowBuildingDrag = false;
        _buildingDragStarted = false;
        _trayDragStarted = false;
        // Turns the minimum drag angle into a slope for OnDrag: at 10 degrees, tan gives about
        // 0.176, so an upward drag counts as vertical when |dy/dx| exceeds 0.176; a drag with dx
        // of zero gives an infinite ratio and also passes.
        _heightWidthRatio =  Mathf.Tan(Mathf.Deg2Rad * _horizontalAngleToDrag);
    }

    public void Init(MarketCard card)
    {
        _marketCard = card;
        _horizontalScrollView = card.market.DraggablePanel;
        // This is the only place the resting position is set, so heights, clamping and the
        // purchase check are all measured from the icon's local origin.
        _originalBuildingIconPos = Vector3.zero;
        ReenableBuildingDrag();
        _containerWidget.alpha = 1;
        _allowBuildingDrag = false;
        _buildingDragStarted = false;
        _trayDragStarted = false;
        _raiseHeightTweener.KillTween();
        _increaseScaleTweener.KillTween();
        _decreaseScaleTweener.KillTween();
        _floatHeightTweener.KillTween();
    }
    
    private void OnPress(bool isPressed)
    {
        // The scroll view hears every press and release, even when the card is locked or not
        // buyable, so the tray can still scroll.
        _horizontalScrollView.Press(isPressed);
        if(_marketCard != null && !_marketCard.CardLockedByFTUE && _marketCard.Buyability == MarketInfoBuyableType.Buyable)
        {
            if(isPressed)
            {
                _buildingDragStartOffset = Vector2.zero;
                _lastTouchPos = UICamera.lastWorldPosition;
                // The plane faces the same way as the card's back and passes through the press
                // point; UpdateBuildingIconContainerPosition projects later touches onto it.
                _dragPlane = new Plane(_containerWidget.cachedTransform.rotation * Vector3.back, _lastTouchPos);
                ReenableBuildingDrag();

                // The hold timer starts only when drag is allowed, which needs any spring return
                // to have ended, and when there is a building icon to lift.
                if (_allowBuildingDrag && !_buildingIconContainer.IsEmpty)
                {
                    _holding = true;
                    StartCoroutine(CheckHoldToDrag());
                }
            }
            else
            {
                _holding = false;
                if( _buildingDragStarted)
                {
                    // Releasing mid building drag springs the icon back instead of buying.
                    ResetBuildingPosition(true);
                }
            }
            
        }
        // Clearing both modes on press and on release makes each gesture choose its mode again in
        // OnDrag.
        _buildingDragStarted = false;
        _trayDragStarted = false;

    }


    private void OnDrag(Vector2 delta)
    {
        if (_buildingDragStarted)
        {
            UpdateBuildingIconContainerPosition();
            CheckIfPurchased();
        }
        else if (_trayDragStarted)
        {
            _horizontalScrollView.Drag();
        }
        else
        {
            // While market.itemBought is set, neither mode starts, so the rest of this branch does
            // nothing and the drag is ignored.
            if(!_marketCard.market.itemBought)
            {
                if (delta.y > 0 && Mathf.Abs(delta.y / delta.x) > _heightWidthRatio && _allowBuildingDrag && _marketCard.Buyability == MarketInfoBuyableType.Buyable && !_buildingIconContainer.IsEmpty)
                {
                    StartBuildingDrag();
                }
                else 
                {
                    _trayDragStarted = true;
                }
            }
            
            if (_buildingDragStarted || _trayDragStarted)
            {
                _holding = false;
                if (DragInitiated != null)
                    DragInitiated(this, new System.EventArgs());
                // Calls itself again with the same delta so the first movement goes to the mode
                // just chosen instead of being dropped.
                OnDrag(delta);
            }
            
        }
    }

    private void StartBuildingDrag()
    {
        if(_marketCard.CardLockedByFTUE)
            return;

        _buildingDragStarted = true;
        _buildingDragStartOffset = Vector2.zero;
        if(UICamera.currentTouch != null)
            _buildingDragStartOffset = UICamera.currentTouch.totalDelta;
        Vector3 localPosition = _buildingIconContainer.cachedTransform.localPosition;
        // Shifts the icon 500 units along local z from its resting depth while it is being
        // dragged.
        localPosition.z = _originalBuildingIconPos.z - 500;
        _buildingIconContainer.cachedTransform.localPosition = localPosition;
        _lastDragPosition = localPosition;

        _raiseHeightTweener.KillTween();
        _floatHeightTweener.KillTween();

        // Grows the icon only if it is not already enlarged (x scale under 1.01) and no grow tween
        // is running.
        if (_buildingIconContainer.cachedTransform.localScale.x < 1.01f && !_increaseScaleTweener.IsTweening)
        {
            _increaseScaleTweener.DoTween();
        }

        StartCoroutine(UpdateContainerWidgetAlpha());
    }

    private void UpdateBuildingIconContainerPosition()
    {
        // The ray uses the touch position minus the start offset, so the icon follows the finger's
        // movement since the drag began instead of its absolute position.
        Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos - _buildingDragStartOffset);
        float enterDistance = 0;
        if (_dragPlane.Raycast(ray, out enterDistance))
        {
            Vector3 endPos = ray.GetPoint(enterDistance);
            Vector3 moveVector = endPos - _lastTouchPos;
            _lastTouchPos = endPos;

            Transform nguiTransform = _buildingIconContainer.cachedTransform;

            // Removes the part of the movement along the icon's local z, so the icon moves only
            // within its own plane; a zero vector skips the round trip.
            if (moveVector.x != 0 || moveVector.y != 0 || moveVector.z != 0)
            {
                moveVector = nguiTransform.InverseTransformDirection(moveVector);
                moveVector.z = 0;
                moveVector = nguiTransform.TransformDirection(moveVector);
            }

            // Transforming the vector and the origin as points and subtracting turns the world
            // movement into the icon's local units, scale included.
            Vector3 nguiOldMoveVector = nguiTransform.InverseTransformPoint(moveVector);
            Vector3 zeroVect = nguiTransform.InverseTransformPoint(Vector3.zero);
            Vector3 moveVect = nguiOldMoveVector - zeroVect;

            // The unclamped position is kept in _lastDragPosition, so after dipping below the rest
            // height the finger must climb back before the icon rises again.
            Vector3 lastDragPosition = _lastDragPosition + moveVect;
            _lastDragPosition = lastDragPosition;

            // Clamps only the shown position so the icon never sinks below its resting height.
            if (lastDragPosition.y < _originalBuildingIconPos.y)
            {
                lastDragPosition.y = _originalBuildingIconPos.y;
            }

            _buildingIconContainer.cachedTransform.localPosition = lastDragPosition;
        }
    }

    private void CheckIfPurchased()
    {
        // Example: with a clearance of 10, the purchase fires once local y is 10 or more above the
        // resting position.
        if ((_buildingIconContainer.cachedTransform.localPosition - _originalBuildingIconPos).y >= _verticalClearanceToBuy)
        {
            if (PlacementInitiated != null)
                PlacementInitiated(this, new System.EventArgs());
            // The snap-back also clears _allowBuildingDrag, so later drag events in this gesture
            // take the tray branch unless market.itemBought is set.
            ResetBuildingPosition(false);
            _buildingDragStarted = false;
        }
    }

    private void ReenableBuildingDrag()
    {
        if (!_allowBuildingDrag)
        {
            // Drag is re-allowed only when no spring exists or the last spring has stopped, so the
            // icon cannot be grabbed while it is springing home.
            _allowBuildingDrag = _springPosition == null || !_springPosition.enabled;
        }
    }


    private IEnumerator CheckHoldToDrag()
    {
        yield return new WaitForSeconds(_holdTimeToDrag);
        // _holding is still true only if the press was neither released nor turned into a drag
        // during the wait.
        if( _holding)
        {
            StartBuildingDrag();
            _holding = false;
            if (DragInitiated != null)
                DragInitiated(this, new System.EventArgs()); 
        }
    }

    private IEnumerator UpdateContainerWidgetAlpha()
    {
        yield return new WaitForEndOfFrame(); //delay so spring position has some time to tween

        // While no spring exists yet, because _springPosition is null until the first springing
        // reset, the loop stops as soon as the drag ends.
        while(_buildingDragStarted || (_springPosition != null && _springPosition.enabled))
        {
            // The fade keeps updating while the icon springs home after release, so the card fades
            // back in as the icon falls.
            ExecuteUpdateContainerWidgetAlpha();
            yield return new WaitForEndOfFrame();
        }
        // Leaves the card fully opaque once the drag and any spring return are over.
        _containerWidget.alpha = 1;
    }

    private void ExecuteUpdateContainerWidgetAlpha()
    {
        float heightOffset = _buildingIconContainer.cachedTransform.localPosition.y - _originalBuildingIconPos.y;
        // The card is fully faded at the clearance times the ratio: with 10 and 0.9, a height of
        // 4.5 gives alpha 0.5 and 9 or more gives 0; negative heights count as zero.
        float dimmingHeightRatio = Mathf.Clamp01(Mathf.Max(heightOffset, 0) / (_verticalClearanceToBuy * _fadeOutHeightRatio));
        float newAlpha = 1 - dimmingHeightRatio;
        _containerWidget.alpha = newAlpha;
    }

    public void ResetBuildingPosition(bool spring)
    {
        if(spring)
        {
            // Springs toward the resting position in local space with strength 20;
            // ReenableBuildingDrag and the fade loop check the stored spring's enabled state.
            _springPosition = SpringPosition.Begin(_buildingIconContainer.cachedGameObject, _originalBuildingIconPos, 20);
            _springPosition.worldSpace = false;
        }
        else
        {
            _buildingIconContainer.transform.localPosition = _originalBuildingIconPos;
        }

        _decreaseScaleTweener.DoTween();
        // Blocks building drag after any reset; ReenableBuildingDrag allows it again at a later
        // press once no spring is running.
        _allowBuildingDrag = false;
    }

    public void RaiseBuilding()
    {
        Vector3 buildingIconPos = _buildingIconContainer.cachedTransform.localPosition;
        // Raises only an icon that is near its rest height (y under 1) and not already rising,
        // then chains the floating tween once the rise ends.
        if(buildingIconPos.y < 1.0f && !_raiseHeightTweener.IsTweening)
        {
            _raiseHeightTweener.DoTween(() => { _floatHeightTweener.DoTween(); });
        }

        if (_buildingIconContainer.cachedTransform.localScale.x < 1.01f && !_increaseScaleTweener.IsTweening)
        {
            _increaseScaleTweener.DoTween();
        }
    }

    public void LowerBuilding()
    {
        // Lowering is ignored while the player is dragging the icon, so the drag is not cut short.
        if(!_buildingDragStarted)
        {
            ResetBuildingPosition(true);
            _raiseHeightTweener.KillTween();
            _increaseScaleTweener.KillTween();
            _floatHeightTweener.KillTween();

            if(!_decreaseScaleTweener.IsTweening)
            {
                _decreaseScaleTweener.DoTween();
            }
        }
    }
}
