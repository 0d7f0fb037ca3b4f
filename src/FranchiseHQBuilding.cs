/*
 * Grows the franchise HQ model with one stacked section per franchise the player owns, up to five,
 * and puts the player's league sign on top. It then resizes the box collider and pick offset to
 * the final height. The section count is saved to the user blob and restored from it, so a stored
 * count can be shown while franchise data is not ready or while the city is being visited. After
 * all entities load, the building listens for the player's franchise updates, rebuilds the model
 * and refreshes a notification pick that shows when the badge counts add up to more than zero.
 */
using System.Collections.Generic;

/*
 * This object represents the Franchise HQ building.
 * 
 * When the player has franchises:
 *   - Building object grows to show player has opened a
 *   restaurant before. (accounts for sparse data).
 *   
 * Stores growth state.
 */

[UnityEngine.RequireComponent(typeof(SVDataScript))]
public class FranchiseHQBuilding : SVTouchBehavior, IUserBlobCallbacksBase, IUserBlobCallbacks2
{
    [UnityEngine.SerializeField] protected UnityEngine.GameObject _sectionsParent;
    [UnityEngine.SerializeField] protected UnityEngine.GameObject[] _sectionPrefabs;
    [UnityEngine.SerializeField] protected SignPrefab[] _signPrefabs;
    [UnityEngine.SerializeField] protected UnityEngine.BoxCollider _buildingCollider;

    /// <summary>
    /// Sections switch to the next prefab after every two stacked sections.
    /// </summary>
    private const int FRANCHISES_PER_SECTION = 2;
    private const int MAX_FRANCHISES_DISPLAYED = 5;
    private const string SECTIONS_DISPLAYED_KEY = "sd";
    private const float STANDARD_HEIGHT = 35f;
    private const string PICK_NAME = "franchiseNotif";

    private PickDisplay _pickDisplay;
    private UnityEngine.GameObject _signInstance;
    /// <summary>
    /// -1 means no count has been computed or restored yet; GetBlobDataToSave saves nothing in that
    /// state.
    /// </summary>
    private int _sectionsDisplayed = -1;
    /// <summary>
    /// Height of the base model, measured in Start and used as the bottom of the stack.
    /// </summary>
    private float _baseHeight = -1f;

    [System.Serializable]
    protected class SignPrefab
    {
        [ProtoIdReference(typeof(ProtoFranchiseLeague))]
        public string leagueId;
        public UnityEngine.GameObject prefab;
    }

    public void Awake()
    {
        SVGameManager.Instance.RegisterComponentForUserBlob(this);
        _pickDisplay = gameObject.GetComponent<PickDisplay>();
    }

    public BlobSaveDictionary GetBlobDataToSave()
    {
        BlobSaveDictionary values = null;
        if(_sectionsDisplayed >= 0)
        {
            values = new BlobSaveDictionary();
            values.Add(SECTIONS_DISPLAYED_KEY, _sectionsDisplayed);
        }
        return values;
    }

    public void RestoreFromBlobData(System.Collections.Generic.Dictionary<string, object> membersAndValues)
    {
        // Only a present key overwrites the count, and a present but unreadable value becomes 0.
        if(membersAndValues.ContainsKey(SECTIONS_DISPLAYED_KEY))
        {
            _sectionsDisplayed = WellezoUtil.GetOrDefaultInt32(membersAndValues, SECTIONS_DISPLAYED_KEY, 0);
        }
    }

    private void Start()
    {
        // The base height must be measured before CheckUpdateModel, because UpdateModel stacks the
        // first section on it.
        _baseHeight = GetModelHeight(GetComponent<ModelReference>().ModelInstance.transform);
        CheckUpdateModel();

        SVEntityChunkManager.LoadAddedEntitiesComplete += OnAllEntitiesLoaded;
        // If loading has already finished, the handler is called directly; it unsubscribes itself
        // in either case.
        if(SVEntityChunkManager.AllEntitiesLoaded)
        {
            OnAllEntitiesLoaded();
        }
    }

    private float GetModelHeight(UnityEngine.Transform modelParent)
    {
        // Uses the mesh on the transform itself, or else on its first child, and returns the top
        // of its bounds in mesh space. Any missing piece logs an error and yields STANDARD_HEIGHT,
        // 35.
        float height = STANDARD_HEIGHT;
        if(modelParent == null)
        {
            Debug.LogError("Null model parent passed in to get model height! Returning standard height.");
        }
        else
        {
            UnityEngine.Transform child = modelParent.GetComponent<UnityEngine.MeshFilter>() == null ? modelParent.GetChild(0) : modelParent;
            if(child == null)
            {
                Debug.LogError("Model parent ' " + modelParent.gameObject.name + " ' passed in has no FBX Model as a child! Returning standard height.");
            }
            else
            {
                UnityEngine.MeshFilter meshFilter = child.gameObject.GetComponent<UnityEngine.MeshFilter>();
                if(meshFilter == null)
                {
                    Debug.LogError("FBX Model ' " + child.gameObject.name + " ' has no mesh filter to get a mesh from! Returning standard height.");
                }
                else if(meshFilter.sharedMesh == null)
                {
                    Debug.LogError("Mesh Filter on ' " + child.gameObject.name + " ' has no shared mesh to get bounds from! Returning standard height.");
                }
                else
                {
                    height = meshFilter.sharedMesh.bounds.max.y;
                }
            }
        }

        return height;
    }

    protected virtual void OnDestroy()
    {
        SVEntityChunkManager.LoadAddedEntitiesComplete -= OnAllEntitiesLoaded;
        FranchiseDataManager.PlayerFranchisesUpdated -= OnFranchisesUpdated;
    }

    private void OnAllEntitiesLoaded()
    {
        // Runs once: swaps the load event for franchise updates and initializes the data manager.
        SVEntityChunkManager.LoadAddedEntitiesComplete -= OnAllEntitiesLoaded;
        FranchiseDataManager.PlayerFranchisesUpdated += OnFranchisesUpdated;
        FranchiseDataManager.Instance.Initialize(true);
    }

    public override bool OnTouch(SVGestureEvent gesture)
    {
        bool handled = false;
        SVTapEvent tap = gesture as SVTapEvent;

        if (tap != null)
        {
            OpenDialog();
            handled = true;
        }

        return handled;
    }

    private void OpenDialog()
    {
        // Until franchise data is ready, floating not-ready text appears 100 units above the
        // building instead of the dialog.
        if(!FranchiseDataManager.Instance.DataReady)
        {
            UnityEngine.Vector3 position = gameObject.transform.position;
            position.y += 100.0f;

            SVFlyOffTextManager.Instance.SpawnText(
                LocHelper.TDialog("Franchises_NotReady"), position, 2, UnityEngine.Color.white, true, true, false, 0.1f);
        }
        else
        {
            SVToaster.DismissAllToasters();
            // Stats are raised only when the dialog actually opened.
            if (FranchiseHelper.OpenFranchiseHQDialog())
            {
                FranchiseStats.RaiseFranchiseHQDialogOpened(this);
            }
        }
    }

    private void OnFranchisesUpdated(object sender, FranchiseUpdateEventArgs e)
    {
        // Updates about other players' franchises leave the building unchanged.
        if(e.IsThisPlayer)
        {
            CheckUpdateModel();
            HandlePick();
        }
    }

    private void CheckUpdateModel()
    {
        bool needsUpdate = false;
        // With live data outside visit mode, the count is the number of franchises capped at five;
        // 7 franchises show 5 sections. A rebuild happens only when the count changed. Otherwise
        // the model is rebuilt from the restored count, or from -1, which stacks nothing.
        if (FranchiseDataManager.Instance.DataReady && !SVVisitModeManager.VisitMode)
        {
            int sectionsDisplayed = 0;
            sectionsDisplayed += FranchiseDataManager.Instance.NumFranchises;

            sectionsDisplayed = UnityEngine.Mathf.Min(sectionsDisplayed, MAX_FRANCHISES_DISPLAYED);
            needsUpdate = sectionsDisplayed != _sectionsDisplayed;
            _sectionsDisplayed = sectionsDisplayed;
        }
        else
        {
            needsUpdate = true;
        }

        if(needsUpdate)
        {
            UpdateModel();
        }
    }

    private void UpdateModel()
    {
        int prefabIndex = 0;
        int numFranchisesUsed = 0;
        float height = _baseHeight;

        int numSectionsSpawned = _sectionsParent.transform.childCount;
        for (int i = 0; i < _sectionsDisplayed; ++i)
        {
            UnityEngine.GameObject section;
            // Sections already under the parent are reused by index; only missing ones are spawned
            // at the running height and ordered to match.
            if(i < numSectionsSpawned)
            {
                section = _sectionsParent.transform.GetChild(i).gameObject;                
            }
            else
            {
                section = NGUITools.AddChild(_sectionsParent, _sectionPrefabs[prefabIndex]);
                UnityEngine.Vector3 position = new UnityEngine.Vector3(0f, height, 0f);
                section.transform.localPosition = position;
                section.transform.SetSiblingIndex(i);
            }

            float lastHeight = GetModelHeight(section.transform);
            // The running height is the base plus every section so far, and it places the next
            // section and the sign.
            height += lastHeight;

            ++numFranchisesUsed;
            if(numFranchisesUsed >= FRANCHISES_PER_SECTION)
            {
                // With two section prefabs and five sections, the order is A, A, B, B, A.
                prefabIndex = (prefabIndex + 1) % _sectionPrefabs.Length;
                numFranchisesUsed = 0;
            }
        }

        if(FranchiseDataManager.Instance.FranchiseLeague != null)
        {
            for(int i = 0; i < _signPrefabs.Length; i++)
            {
                if(_signPrefabs[i].leagueId == FranchiseDataManager.Instance.FranchiseLeague.id)
                {
                    // The sign is replaced when there is none or when the current instance's name
                    // does not contain the matching prefab's name.
                    if(_signInstance == null || !_signInstance.name.Contains(_signPrefabs[i].prefab.name))
                    {
                        UnityEngine.Object.Destroy(_signInstance);
                        _signInstance = NGUITools.AddChild(this.gameObject, _signPrefabs[i].prefab);
                    }
                    
                    UnityEngine.Vector3 position = new UnityEngine.Vector3(0f, height, 0f);
                    _signInstance.transform.localPosition = position;

                    float lastHeight = GetModelHeight(_signInstance.transform);
                    height += lastHeight;
                }
            }

        }

        // Rounding up gives the collider a whole-number height.
        UpdateModelCollider(UnityEngine.Mathf.Ceil(height));
    }

    private void UpdateModelCollider(float colliderHeight)
    {
        UnityEngine.Vector3 center = _buildingCollider.center;
        // Centering at half the height makes the box span from local y 0 up to the top of the
        // stack.
        center.y = colliderHeight / 2f;
        _buildingCollider.center = center;

        UnityEngine.Vector3 size = _buildingCollider.size;
        size.y = colliderHeight;
        _buildingCollider.size = size;

        // The pick sits at the top of the stack.
        _pickDisplay.Offset.y = colliderHeight;
    }

    private void HandlePick()
    {
        AddPick();
        _pickDisplay.UpdatePickShown();
    }

    private void AddPick()
    {
        // The pick is spawned once, with ShouldShowPick as its visibility test.
        if(!_pickDisplay.HasPick(PICK_NAME))
        {
            PickData pd = PickDisplayManager.Instance.GetPickDataByName(PICK_NAME);
            pd.shouldShowPick = ShouldShowPick;
            pd.SpawnPick(_pickDisplay);
        }
    }

    private bool ShouldShowPick(SVGuitarPick pick)
    {
        // Sums GetBadgeCount over all of the player's franchises and shows the pick only when the
        // sum is positive.
        int badgeCount = 0;
        foreach(FranchiseDataModel franchise in FranchiseDataManager.Instance.PlayerFranchises.Values)
        {
            badgeCount += franchise.GetBadgeCount();
        }
        return badgeCount > 0;
    }
}
