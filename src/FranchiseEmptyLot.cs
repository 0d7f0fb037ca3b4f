/*
 * Turns a tap on an empty lot into the franchise requests dialog, keeps that dialog fed with
 * recommended listings, and places an accepted franchise into the lot. When the queued dialog
 * arrives, its callback wires HandleListingEvent and stores the lot in the static
 * _lastOpenedEmptyLot so ReOpenRequestDialog can reach it. The callback also subscribes to the
 * global dialog-closing event and starts a polling coroutine, and HandleDialogClosing undoes this
 * wiring. The lot registers with FranchiseDataManager in Awake, unregisters in OnDestroy, and
 * delays the manager's Initialize until all entities have loaded.
 */
using System.Collections;
using UnityEngine;

/*
 * This object represents an empty lot that is ready for franchising.
 */
public class FranchiseEmptyLot : SVTouchBehavior, IComponentInterface, ISimulationEntity
{
    private FranchiseRequestsDialog listingsView = null;
    PickDisplay _pickDisplay;
    private static FranchiseEmptyLot _lastOpenedEmptyLot;

    private void Start()
    {
        InitializeManager();
    }

    private void InitializeManager()
    {
        // Removing the handler before adding it keeps a single subscription however often this
        // runs. Once entities are loaded, it unsubscribes and initializes the data manager.
        if(!SVEntityChunkManager.AllEntitiesLoaded)
        {
            SVEntityChunkManager.LoadAddedEntitiesComplete -= InitializeManager;
            SVEntityChunkManager.LoadAddedEntitiesComplete += InitializeManager;
        }
        else
        {
            SVEntityChunkManager.LoadAddedEntitiesComplete -= InitializeManager;
            FranchiseDataManager.Instance.Initialize(true);
        }
    }

    public override bool OnTouch(SVGestureEvent gesture)
    {
        bool handled = false;
        SVTapEvent tap = gesture as SVTapEvent;

        if(tap != null)
        {
            // In visit mode the tap is still reported as handled, although OnVisitTouch does
            // nothing.
            if(SVVisitModeManager.VisitMode)
            {
                OnVisitTouch();
            }
            else
            {
                OnTouch();
            }
            handled = true;
        }
        return handled;
    }

    private void OnTouch()
    {
        ShowOrUpdateRecommendedListingsDialog();
    }

    private void OnVisitTouch()
    {
        
    }

    //Show or update Dialog
    private void ShowOrUpdateRecommendedListingsDialog()
    {
        // Nothing opens or refreshes when the network check fails.
        if(!FranchiseHelper.CheckNetworkAndNotify())
        {
            return;
        }

        if(null == listingsView) //queue up a Dialog
        {
            SVUIManager.Instance.QueueDialogByProtoId("FranchiseRequestsDialog",
            delegate(GameObject dialogInstance)
            {
                listingsView = dialogInstance.GetComponent<FranchiseRequestsDialog>();
                listingsView.ListingEvent = HandleListingEvent;
                _lastOpenedEmptyLot = this;

                FranchiseStats.RaiseFranchiseListingsDialogOpened(this);
                SVDialog.DialogClosing += HandleDialogClosing;

                // Stopping first ensures only one polling loop runs for this lot.
                StopAllCoroutines();
                StartCoroutine(UpdateDialogWithRecommendedListings(listingsView));
            });
        }
        else
        {
            StopAllCoroutines();
            StartCoroutine(UpdateDialogWithRecommendedListings(listingsView));
        } 
    }

    IEnumerator UpdateDialogWithRecommendedListings(FranchiseRequestsDialog dlg)
    {
        // Each pass pushes the current recommendations to the dialog and asks for more when fewer
        // than 6 are held, then waits for the polling interval. The loop ends only through
        // StopAllCoroutines.
        while (true)
        {
            System.Collections.Generic.List<FranchiseIdAndPlayerId> listings = FranchiseListingsManager.Instance.GetRecommendedFranchises();
            dlg.Franchises = listings;

            if(listings.Count < 6)
            {
                FranchiseListingsManager.Instance.FetchRecommendedListings();
            }
            yield return new UnityEngine.WaitForSeconds(FranchiseHelper.FranchiseListingsPollingTimeSeconds);
        }
    }

    void HandleDialogClosing(SVDialog dialog, bool cancelled)
    {
        // DialogClosing is raised for every dialog, so closings of other dialogs are ignored.
        if (dialog != listingsView)
            return;

        listingsView.ListingEvent = null;
        StopAllCoroutines();
        SVDialog.DialogClosing -= HandleDialogClosing;
    }

    private void Awake()
    {
        FranchiseDataManager.Instance.AddFranchiseWorldObject(this);
        _pickDisplay = GetComponent<PickDisplay>();
    }

    private void OnDestroy()
    {
        if(null != FranchiseDataManager.Instance)
        {
            FranchiseDataManager.Instance.RemoveFranchiseWorldObject(this);
        }
        _pickDisplay = null;
    }

    private void HandleListingEvent( object sender, FranchiseRequestEventArgs e )
    {
        if(null == listingsView || e == null || e.Franchise == null)
        {
            return;
        }

        // Only an accepted listing acts; other events, and events with no franchise, are ignored.
        if(e.IsAccepted)
        {
            PlaceFranchiseInLot(e.Franchise.Id);
        }
    }

    /// <summary>
    /// Requires the franchise to be known to FranchiseDataManager and the current player to be one
    /// of its members. It then starts placement on this lot's GameObject, notifies the franchise
    /// owner, raises stats and closes the dialog.
    /// </summary>
    public void PlaceFranchiseInLot(string franchiseId)
    {
        FranchiseDataModel franchise;
        if(!FranchiseDataManager.Instance.TryGetFranchiseById(franchiseId, out franchise))
        {
            return;
        }

        if(null == franchise.GetMemberByPid(SVGameManager.PlayerIDString))
        {
            return;
        }

        PlacementModeDelegator.Instance.PlaceFranchise(this.gameObject, franchise.Id, franchise.PlayerId, franchise.ProtoId);        

        FranchiseHelper.FranchiseAcceptedPushNotif(franchise, franchise.PlayerId);
        FranchiseStats.RaiseFranchiseAccepted(franchise);
        

        if(null != listingsView)
        {
            listingsView.CloseDialog(false, false);
        }
    }

    public static void ReOpenRequestDialog()
    {
        // Unity's overloaded null check also treats a destroyed lot as null, so nothing reopens
        // once the lot is gone.
        if(_lastOpenedEmptyLot != null)
        {
            _lastOpenedEmptyLot.OnTouch();
        }
    }

    private void UpdateView()
    {
        if(null == _pickDisplay)
        {
            return;
        }
        
        // Turns the fundable state off, the reverse of what InitFriendProfilePick turns on.
        _pickDisplay.SetStateEnabled(BuildingState.FRANCHISE_FUNDABLE, false);
    }

    private void InitFriendProfilePick(string playerId)
    {
        // Makes sure the pick exists, points its profile at the given player and enables the
        // fundable state. It stops without change if the pick or its profile component is missing.
        AddPickData();
        PickData pickData = _pickDisplay.GetPick("franchiseFund");
        if(null == pickData)
        {
            return;
        }

        GuitarPickFriendProfile profilePick = pickData.pick.GetComponent<GuitarPickFriendProfile>();
        if(null == profilePick)
        {
            return;
        }

        profilePick.Setup(playerId);      
        _pickDisplay.SetStateEnabled(BuildingState.FRANCHISE_FUNDABLE, true);
    }

    private void AddPickData()
    {
        if(null == _pickDisplay)
        {
            return;
        }

        PickDisplayManager pickDataManager = PickDisplayManager.Instance;
        // The franchiseFund pick is spawned only once, as a friend-profile pick parented to the
        // lot.
        if(!_pickDisplay.HasPick("franchiseFund"))
        {
            PickData pd = pickDataManager.GetPickDataByName("franchiseFund");
            SVGuitarPick pick = SVGuitarPickManager.Instance.SpawnCustomPick(gameObject.transform, 10.0f, null, GuitarPicks.Instance.friendProfile);
            pick.gameObject.SetActive(true);
            pd.pick = pick;
            _pickDisplay.AddPickData(pd);
        }
    }

    public void SimulationBuildActions(CitySimulationActionFactory factory)
    {
        // Gives the city simulation a build-franchise-business action for this lot.
        factory.CreateBuildFranchiseBusinessAction(gameObject);
    }

    public GameObject SimulationExecuteAction(int userData = 0)
    {
        return null;
    }

    public int GetSecondsTilNextInteraction()
    {
        return -1;
    }
}
