/*
 * Owns the Festival objects, keyed by id. One map holds the player's own city and another holds a
 * visited city. GetFestival chooses the map by visit mode and creates festivals on demand. Own
 * festivals are saved to and restored from the user blob. RestoreOnVisit rebuilds the visited
 * city's festivals and opens a dialog for the first one with an active order. Festival-category
 * guild request data is forwarded to the player's own festivals.
 */
using UnityEngine;

using System.Collections.Generic;

public class FestivalManager : MonoBehaviour, IUserBlobCallbacksBase, IUserBlobCallbacks2, IVisitBlobCallbacks
{
    public static FestivalManager Instance;

    private Dictionary<string, Festival> festivals = new Dictionary<string, Festival>();
    private Dictionary<string, Festival> visitFestivals = new Dictionary<string, Festival>();


    /// <summary>
    /// Only an exact FestivalManager becomes the singleton; a subclass still registers for blob
    /// callbacks but does not replace Instance.
    /// </summary>
    public virtual void Awake() {
        if (GetType() == typeof(FestivalManager)) {
            Instance = this;
        }

        SVGameManager.Instance.RegisterComponentForUserBlob(this);
    }

    /// <summary>
    /// Own festivals are created with a null player id, and visited ones with the visited player's
    /// id. Either way the method returns a festival, creating it if needed.
    /// </summary>
    public Festival GetFestival(string id)
    {
        Festival festival;
        if (SVVisitModeManager.VisitMode) {
            if (!visitFestivals.TryGetValue(id, out festival)) {
                visitFestivals[id] = festival
                    = new Festival(SVVisitModeManager.VisitModePlayerId, id);
            }
        }
        else {
            if (!festivals.TryGetValue(id, out festival)) {
                festivals[id] = festival = new Festival(null, id);
            }
        }
        return festival;
    }

    /// <summary>
    /// Returns the first own festival in dictionary enumeration order, or null when there are none.
    /// Visited festivals are not considered.
    /// </summary>
    public Festival GetAnyFestival()
    {
        Festival festival = null;
        foreach (var festivalData in festivals.Values) {
            festival = festivalData;
            break;
        }
        return festival;
    }

    /// <summary>
    /// The subscription is paired with the unsubscribe in OnDestroy, so a destroyed manager is not
    /// called again.
    /// </summary>
    void Start()
    {
        GuildRequestsManager.DataReceived += OnDataReceived;
    }

    void OnDestroy()
    {
        GuildRequestsManager.DataReceived -= OnDataReceived;
    }

    /// <summary>
    /// Only the player's own festivals receive guild data; visited festivals are not notified.
    /// </summary>
    void OnDataReceived(GuildRequestsManager.Request request)
    {
        if(request.category != GuildRequestsManager.RequestCategory.Festival) {
            return;
        }

        foreach (KeyValuePair<string, Festival> festivalData in festivals)
        {
            festivalData.Value.OnDataReceived(request);
        }
    }

    public BlobSaveDictionary GetBlobDataToSave()
    {
        BlobSaveDictionary result = new BlobSaveDictionary();

        foreach (KeyValuePair<string, Festival> pair in festivals)
        {
            result.Add(pair.Key, pair.Value.GetBlobDataToSave());
        }

        return result;
    }

    /// <summary>
    /// Replaces every own festival. A saved value that is not a Dictionary&lt;string, object&gt;
    /// reaches RestoreFromBlobData as null.
    /// </summary>
    public void RestoreFromBlobData(System.Collections.Generic.Dictionary<string, object> membersAndValues)
    {
        festivals.Clear();
        foreach (KeyValuePair<string, object> pair in membersAndValues)
        {
            Festival festival = new Festival(null, pair.Key);
            festivals[pair.Key] = festival;
            festival.RestoreFromBlobData(pair.Value as Dictionary<string, object>);
        }
    }

    public void RestoreOnVisit(System.Collections.Generic.Dictionary<string, object> membersAndValues)
    {
        visitFestivals.Clear();

        foreach (KeyValuePair<string, object> entry in membersAndValues) {
            Festival festival = new Festival(SVVisitModeManager.VisitModePlayerId, entry.Key);
            visitFestivals[entry.Key] = festival;
            festival.RestoreFromBlobData(entry.Value as Dictionary<string, object>);
        }

        // Opens at most one FestivalDialog: the first festival in Idle, Active or Complete that
        // has an Active order. It returns straight after opening.
        foreach (KeyValuePair<string, Festival> entry in visitFestivals) {
            FestivalState state = entry.Value.State;
            switch (state) {
            case FestivalState.Idle:
            case FestivalState.Active:
            case FestivalState.Complete:
                foreach (FestivalOrder order in entry.Value.orders) {
                    if (order.State == FestivalOrderState.Active) {
                        FestivalDialog.Open(entry.Value);
                        return;
                    }
                }
                break;
            }
        }
    }
}
