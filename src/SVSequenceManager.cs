/*
 * Runs the lifecycle of scripted sequences. During startup it reads the list of sequence ids from
 * proto config, adopts scene objects whose names match a sequence prefab and creates instances for
 * sequences with saved progress. A coroutine then updates every active sequence each frame and
 * checks one config entry per frame, round-robin, for automatic start. Sequences report start,
 * completion, interruption and failure through the static SVSequence.SequenceEvent, which keeps
 * the active list and per-id completion counts. Saved progress must arrive through
 * RestoreFromBlobData before StartupInitializer finishes, and the counts are also exposed to proto
 * expressions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SVSequenceManager : MonoBehaviour , IUserBlobCallbacksBase, IUserBlobCallbacks2
{
    /// <summary>
    /// Proto database id under which the manager's configuration, including its ordered list of
    /// sequence ids, is stored.
    /// </summary>
    public const string MANAGER_DATA_ID = "SVSequenceManager";
    private const string LOG_GROUP = "Sequence";
    /// <summary>
    /// Number of config entries StartNewSequences examines per frame; with 1 and ten entries, each
    /// entry is rechecked every ten frames.
    /// </summary>
    private const int START_SEQUENCES_PER_FRAME = 1;

    /// <summary>
    /// Short keys for the active and completed maps in the save blob; changing them makes existing
    /// saves unreadable by RestoreFromBlobData.
    /// </summary>
    private const string ACTIVE_SEQUENCES_KEY = "s";
    private const string COMPLETED_SEQUENCES_KEY = "c";

    public bool _debugMode;

    /// <summary>
    /// Stays null until LoadConfig runs in StartupInitializer; StartNewSequences indexes into its
    /// sequence list.
    /// </summary>
    private ProtoSequenceManager _configData;

    /// <summary>
    /// Replaced by this manager's own GameObject in GenerateTutorialPrefab, so created sequences
    /// become children of the manager.
    /// </summary>
    [SerializeField]
    protected GameObject _sequenceContainer;

    /// <summary>
    /// Every known sequence, whether instantiated from a prefab or adopted from the scene;
    /// GetSequenceById searches only this list.
    /// </summary>
    private List<SVSequence> _sequences = new List<SVSequence>();
    /// <summary>
    /// Sequences found already in the scene; OnSequenceEnd never destroys these, even when they run
    /// only once.
    /// </summary>
    private List<SVSequence> _externalSequences = new List<SVSequence> ();

    /// <summary>
    /// Filled by the SequenceStarted event and emptied on completion; updated each frame and saved
    /// with its checkpoint nodes.
    /// </summary>
    private List<SVSequence> _activeSequences = new List<SVSequence>();

    /// <summary>
    /// Maps a sequence id to how many times it completed; the mere presence of a key is what most
    /// checks treat as completed.
    /// </summary>
    private Dictionary<string, int> _completedSequences = new Dictionary<string, int>();
    /// <summary>
    /// Maps a saved sequence id to its checkpoint node. RestoreFromBlobData fills it,
    /// StartupInitializer uses it, and then it is set to null.
    /// </summary>
    private Dictionary<string, int> _sequencesToRestore = new Dictionary<string, int>();

    #region Debug
    public List<string> GetSequenceNames()
    {
        // Returns a copy of the configured id array, so callers can't change the config.
        return new List<string>( _configData.sequences );
    }

    public List<string> GetActiveSequenceNames()
    {
        List<string> activeNames = new List<string>();
        for ( int i = 0, c = _activeSequences.Count; i < c; i++ )
        {
            activeNames.Add( _activeSequences[i].SequenceId );
        }
        return activeNames;
    }

    public string GetActiveNodeNameInSequence( string sequenceId )
    {
        string activeNodeName = null;
        SVSequence sequence = GetSequenceById( sequenceId );
        if ( sequence != null && _activeSequences.Contains( sequence ) )
        {
            // A name is returned only for sequences in the active list; otherwise the result is
            // null.
            activeNodeName = sequence.CurrentNode.gameObject.name;
        }

        return activeNodeName;
    }

    /// <summary>
    /// Matches either the SequenceId or the GameObject name, and returns the first hit in
    /// _sequences order. A null or empty id returns null.
    /// </summary>
    public SVSequence GetSequenceById( string sequenceId )
    {
        SVSequence sequence = null;
        if ( !string.IsNullOrEmpty( sequenceId ) )
        {
            for ( int i = 0; i < _sequences.Count; i++ )
            {
                if ( _sequences[i].SequenceId == sequenceId || _sequences[i].gameObject.name == sequenceId )
                {
                    sequence = _sequences[i];
                    break;
                }
            }
        }

        return sequence;
    }

    public bool HasSequenceWithId( string sequenceId )
    {
        return GetSequenceById( sequenceId ) != null;
    }
    #endregion

    public static SVSequenceManager Instance
    {
        get
        {
            return SVSingleton<SVSequenceManager>.Get();
        }
    }
    /////////////////////////////////////////////////////////////

    public bool StartSequence( string sequenceId, bool checkCanStart = true )
    {
        // Starting by id works only for sequences already in _sequences; no instance is created
        // here.
        bool started = false;
        SVSequence sequence = GetSequenceById( sequenceId );
        if ( sequence != null )
        {
            started = StartSequence( sequence, checkCanStart );
        }
        else
        {
            LogError( "No sequence exists with id " + sequenceId );
            started = false;
        }

        return started;
    }

    public bool StartSequence( SVSequence sequence, bool checkCanStart = true )
    {
        bool started = false;
        if ( sequence != null )
        {
            // Starts from node 0. The sequence joins _activeSequences only when it raises
            // SequenceStarted, which OnSequenceStart handles.
            started = sequence.StartSequence( 0, checkCanStart );
        }
        else
        {
            LogError( "Trying to start a null sequence" );
            started = false;
        }

        return started;
    }

    private bool RestoreSequence( string sequenceId, int restoreNode )
    {
        bool started = false;
        SVSequence sequence = GetSequenceById( sequenceId );
        if ( sequence != null )
        {
            // The result is true whenever the sequence exists, whatever RestoreSequence does with
            // the node index.
            sequence.RestoreSequence( restoreNode );
            started = true;
        }
        else
        {
            LogError( "Trying to restore a null sequence!" );
            started = false;
        }

        return started;
    }

    /// <summary>
    /// Holds the running update coroutine so StartSequenceUpdate launches it only once.
    /// </summary>
    private IEnumerator _sequenceUpdateLoop;

    private IEnumerator UpdateSequenceLoop()
    {
        // Blocks until StartupInitializer sets _started, so updates never run before config and
        // restored sequences are in place.
        while ( !_started )
        {
            yield return null;
        }

        yield return new WaitForEndOfFrame();

        // place active sequences at their current node
        for ( int i = 0; i < _activeSequences.Count; i++ )
        {
            // Each sequence already in the active list at this point is started again from its
            // checkpoint node, with the start conditions checked.
            _activeSequences[i].StartSequence( _activeSequences[i].CheckpointNode, true );
        }

        yield return new WaitForEndOfFrame();

        // Kept across frames so that the auto-start scan resumes where the previous frame stopped.
        int startSequenceIndex = 0;

        while ( true )
        {
            // update existing sequences...
            UpdateSequences();

            // start new sequences...
            StartNewSequences( ref startSequenceIndex );

            // Each frame does one update pass and one start scan at the end of the frame.
            yield return new WaitForEndOfFrame();
        }
    }

    private void UpdateSequences()
    {
        float deltaTime = Time.deltaTime;

        // Walks backwards, so a sequence that completes during its update and is removed from
        // _activeSequences by the completion event doesn't shift entries still to be visited.
        for ( int i = ( _activeSequences.Count - 1 ); i >= 0; i-- )
        {
            SVSequence activeSequence = _activeSequences[i];
            activeSequence.UpdateSequence( deltaTime );
        }
    }

    private void StartNewSequences( ref int index)
    {
        // Despite its name, firstValidIndex is the exclusive end of this frame's slice. For
        // example, with 5 configured ids and index 4, the bound is min(5, 5) = 5, so entry 4 is
        // checked, and then index wraps to 0. With an empty list, the bound is 0 and nothing is
        // checked.
        int firstValidIndex = Mathf.Min( index + START_SEQUENCES_PER_FRAME, 
                                         _configData.sequences.Length );

        while ( index < firstValidIndex )
        {
            ProtoSequence sequenceData = _configData[index];
            SVSequence sequence = GetSequenceById( sequenceData.id );
            // Running sequences are skipped; idle ones and ids with no instance yet are candidates
            // for automatic start.
            if ( sequence == null || !sequence.IsRunning )
            {
                if ( sequenceData.startsAutomatically && CanStartSequence( sequenceData ) )
                {
                    if ( sequence == null )
                    {
                        // Instances are created only when the sequence is about to start, so
                        // unused sequences never load their prefab.
                        sequence = CreateSequenceInstance( sequenceData );
                    }

                    StartSequence( sequence );
                }
            }

            index++;
        }

        // Wrapping back to 0 makes the scan cycle through the whole list for as long as the
        // coroutine runs.
        if ( index == _configData.sequences.Length )
            index = 0;
    }

    #region Helpers
    /// <summary>
    /// A sequence can start only when all of these hold: it is not both run-once and already
    /// completed, its completion flag is unset or absent, its requirements evaluate to true (true
    /// being the default passed to EvaluateOrDefault), and no sequence later in its chain has
    /// completed.
    /// </summary>
    public bool CanStartSequence( ProtoSequence sequenceData )
    {
        bool completedBefore = sequenceData.runsOnlyOnce && _completedSequences.ContainsKey( sequenceData.id );
        bool completionFlag = !string.IsNullOrEmpty(sequenceData.completionFlag) &&  FlagsHelper.IsFlagSet( sequenceData.completionFlag );
        bool canStart = !completedBefore && !completionFlag && sequenceData.requirements.EvaluateOrDefault( true ) && !IsActiveAncestorCompleted( sequenceData );
        return canStart;
    }

    /// <summary>
    /// Follows the nextSequenceId links through the proto database and returns true at the first
    /// successor with a completion entry. The starting sequence itself is not checked, and the walk
    /// stops at an id with no data. For example, with A → B → C and C completed, A can't start.
    /// </summary>
    public bool IsActiveAncestorCompleted( ProtoSequence sequenceData )
    {
        bool compledForEver = false;
        while ( !string.IsNullOrEmpty( sequenceData.nextSequenceId ) )
        {
            sequenceData = SVProtoDatabase.GetDataByTypeAndId<ProtoSequence>( sequenceData.nextSequenceId );
            if ( sequenceData == null )
            {
                break;
            }

            if ( _completedSequences.ContainsKey( sequenceData.id ) )
            {
                compledForEver = true;
                break;
            }
        }

        return compledForEver;
    }

    /// <summary>
    /// Returns an idle existing sequence, or a new instance, when CanStartSequence passes, without
    /// starting it. It returns null when the proto data is missing, the sequence is running or it
    /// can't start.
    /// </summary>
    public SVSequence CreateAndGetSequenceById( string sequenceId )
    {
        ProtoSequence protoData = SVProtoDatabase.GetDataByTypeAndId<ProtoSequence>( sequenceId );
        if ( protoData == null )
        {
            return null;
        }

        SVSequence existingSeq = GetSequenceById( protoData.id );
        if ( existingSeq == null || !existingSeq.IsRunning )
        {
            if ( CanStartSequence( protoData ) )
            {
                if (existingSeq == null )
                {
                    existingSeq = CreateSequenceInstance( protoData );
                }

                return existingSeq;
            }
        }

        return null;
    }

    /// <summary>
    /// Loads and instantiates the prefab under the container and assigns the proto data before
    /// Init. It then registers the instance in _sequences, and returns null when the prefab can't
    /// be loaded or instantiated.
    /// </summary>
    private SVSequence CreateSequenceInstance( ProtoSequence sequenceData )
    {
        GameObject sequencePrefab = SVAssetManager.Load<GameObject>( sequenceData.prefab );
        GameObject sequenceObj = sequencePrefab != null ? GameObject.Instantiate( sequencePrefab ) as GameObject : null;
        SVSequence sequence = null;
        if ( sequenceObj )
        {
            // parent the instance into a standard node
            sequenceObj.transform.parent = this._sequenceContainer.transform;
            // Renaming to the prefab name drops Unity's "(Clone)" suffix, so GetSequenceById and
            // the GameObject.Find lookup in LoadConfigSequencesFromList can match the object by
            // name.
            sequenceObj.name = sequencePrefab.name;

            sequence = sequenceObj.GetComponent<SVSequence>();
            sequence.data = sequenceData;
            sequence.Init();
            _sequences.Add( sequence );

            Log( "Created sequence " + sequenceData.id );
        }
        else
        {
            LogError( "Failed to instantiate sequence prefab " + sequenceData.prefab );
        }

        return sequence;
    }

    // listen to this event and process events sent by sequences
    void OnSequenceEvent( SequenceEventType eventType, SVSequence sourceSequence, string customEventData )
    {
        // Events with no source are ignored. Interruption and failure both end the sequence
        // without counting a completion, and the custom data only feeds the failure message.
        if ( sourceSequence != null )
        {
            switch ( eventType )
            {
                case SequenceEventType.SequenceStarted:
                    {
                        OnSequenceStart( sourceSequence );
                    }
                    break;
                case SequenceEventType.SequenceCompleted:
                    {
                        OnSequenceEnd( sourceSequence, true );
                    }
                    break;
                case SequenceEventType.SequenceInterrupted:
                    {
                        OnSequenceEnd( sourceSequence, false );
                    }
                    break;
                case SequenceEventType.Failed:
                    {
                        OnSequenceEnd( sourceSequence, false );

                        string err = "Sequence " + sourceSequence.SequenceId + " failed: " + customEventData;
                        LogError( err );
                    }
                    break;
            }
        }
    }

    private void OnSequenceStart( SVSequence sequence )
    {
        // The guard keeps one entry per sequence when a sequence raises SequenceStarted again, for
        // instance when it is restarted at its checkpoint.
        if ( !_activeSequences.Contains( sequence ) )
        {
            _activeSequences.Add( sequence );
        }

        Log( "Started sequence " + sequence.SequenceId );
    }

    private void OnSequenceEnd( SVSequence sequence, bool sequenceCompleted )
    {
        // Only completion changes state here; an interrupted or failed sequence stays in
        // _activeSequences and its count is unchanged.
        if ( sequenceCompleted )
        {
            if ( !_completedSequences.ContainsKey( sequence.SequenceId ) )
            {
                // A first completion inserts 0 and the increment makes it 1, so after n
                // completions the count is n.
                _completedSequences.Add( sequence.SequenceId , 0);
            }
            _completedSequences[sequence.SequenceId]++;

            _activeSequences.Remove( sequence );

            // Run-once sequences created from prefabs are dropped from _sequences and destroyed. A
            // later start by id then fails, and StartNewSequences would create a new instance if
            // CanStartSequence allowed it.
            if ( sequence.data.runsOnlyOnce && !_externalSequences.Contains( sequence ) )
            {
               _sequences.Remove( sequence );
                Destroy( sequence.gameObject );
           }

            // The completion flag is set only by the last sequence of a chain, the one without a
            // next id; CanStartSequence then refuses to start that sequence.
            if ( sequence.NextSequenceId == null && sequence.CompletionFlag != null )
            {
                FlagsHelper.SetFlag( sequence.CompletionFlag );
            }
        }

        Log( "Ended sequence: " + sequence.SequenceId );
    }


    /// <summary>
    /// True once the id has a completion entry; false when no manager instance exists.
    /// </summary>
    public static bool SequenceIsComplete ( string sequenceId) {
        bool isComplete = false;
        if (Instance != null) {
            isComplete = Instance._completedSequences.ContainsKey (sequenceId);
        }
        return isComplete;
    }

    public bool IsActiveOrComplete( string sequenceId )
    {
        // A stored count of zero does not count as complete here, whereas SequenceIsComplete
        // checks only for the key.
        if ( _completedSequences.ContainsKey( sequenceId ) && _completedSequences[sequenceId] > 0 )
            return true;

        for ( int i = 0, count = _activeSequences.Count; i < count; i++ )
        {
            if ( sequenceId == _activeSequences[i].SequenceId )
            {
                return true;
            }
        }

        return false;
    }
    #endregion

	#region Debug
	/// <summary>
	/// The body is empty, so every Log call is discarded; only LogError reaches the Unity console.
	/// </summary>
	void Log( string msg )
	{
    }

	void LogError( string msg )
	{
        Debug.LogError(msg); 
    }

    public bool DebugTryStartSequence( string id )
    {
        bool started = false;
        return started;
    }

    public void DebugStepSequenceBackward( string sequenceId )
    {
    }

    public void DebugPauseToggleSequence( string sequenceId, bool toggle )
    {
    }

    public void DebugKillSequence( string sequenceId )
    {
    }

    public void DebugCompleteSequence( string sequenceId )
    {
    }
    #endregion


    /// <summary>
    /// Registers the startup coroutine with its dependencies, registers this manager for user blob
    /// save and restore, and adds the expression functions.
    /// </summary>
    public void Awake()
    {
        SVStartupManager.AddInitializer( new SVInitializerCoroutine( StartupInitializer ), GetDependencies() );
        SVGameManager.Instance.RegisterComponentForUserBlob(this);
        ProtoExpressionInit();
    }

	void OnDestroy()
    {
        // Unsubscribes from the static event, which would otherwise keep delivering events to this
        // destroyed manager.
        SVSequence.SequenceEvent -= OnSequenceEvent;
    }

    /// <summary>
    /// Types passed with StartupInitializer to the startup manager as its dependencies.
    /// </summary>
    public System.Type[] GetDependencies()
    {
        return new[] {
            typeof(SVZRuntime),
            typeof(SVCloudSyncV3),
            // The gameboard's step loads the user blob, which restores the saved sequences and flags.
            typeof(GameboardManager)
        };
    }

    /// <summary>
    /// The order matters. LoadConfigSequences needs _sequencesToRestore, already filled from the
    /// blob, to pre-create saved sequences. Listeners are registered before restoring so that
    /// events raised while restoring reach OnSequenceStart. Only then does _started let the update
    /// loop run.
    /// </summary>
    public IEnumerator StartupInitializer()
    {
        LoadConfig();
        GenerateTutorialPrefab();

        // wait for flags
        yield return new WaitForEndOfFrame();

        LoadConfigSequences();

        // wait for configs (for now)
        yield return new WaitForEndOfFrame();

        RegisterListeners();

        foreach ( KeyValuePair<string, int> kvp in _sequencesToRestore )
        {
            RestoreSequence( kvp.Key, kvp.Value );
        }
        // After this point RestoreFromBlobData returns early because _started is true, so the null
        // map is never written again.
        _sequencesToRestore = null;

        _started = true;
        StartSequenceUpdate();

        yield break;
    }

    #region Load
    private void LoadConfig()
    {
        _configData = SVProtoDatabase.GetDataByTypeAndId<ProtoSequenceManager>( MANAGER_DATA_ID );
    }

    private void GenerateTutorialPrefab()
    {
        _sequenceContainer = gameObject;
    }

    private void LoadConfigSequences()
    {
        if ( _configData != null )
        {
            // Starts a fresh list, so any sequences registered before startup are forgotten.
            _sequences = new List<SVSequence>();
            LoadConfigSequencesFromList( _configData.sequences );
        }
        else
        {
            Log( "No tutorial config data to load sequences from." );
        }
    }

    private bool _started = false;

    /// <summary>
    /// For each configured id, it loads the prefab and adopts a same-named scene object that has an
    /// SVSequence as an external sequence. Otherwise it creates an instance only when saved
    /// progress names the id, and leaves other sequences for lazy creation in StartNewSequences.
    /// </summary>
    private void LoadConfigSequencesFromList( string[] list)
    {
        if (_externalSequences == null) {
            _externalSequences = new List<SVSequence>();
        }

        if ( list != null )
        {
            for ( int i = 0, c = list.Length; i < c; i++ )
            {
                var protoSequence = SVProtoDatabase.GetDataByTypeAndId<ProtoSequence>( list[i] );
                string sequencePrefabName = null;
                if (protoSequence != null) {
                    sequencePrefabName = protoSequence.prefab;
                }
                else {
                    Debug.LogError("No sequence data found for id "+list[i]);
                }

                GameObject sequencePrefab = SVAssetManager.Load<GameObject>( sequencePrefabName );

                if ( sequencePrefab == null )
                {
                    Debug.LogError( "null sequence prefab, sequencePrefabName="+sequencePrefabName );
                   continue;
                }

                // GameObject.Find matches only active objects, so an inactive scene copy is not
                // adopted.
                GameObject sequenceObj = GameObject.Find( sequencePrefab.name );
                
                if( sequenceObj != null )
                {
                    SVSequence sequenceInstance = sequenceObj.GetComponent<SVSequence>();
                    if (sequenceInstance != null) {
                        _externalSequences.Add(sequenceInstance);
                        _sequences.Add( sequenceInstance );
                    }
                    else {
                        // A same-named object without an SVSequence is treated as absent, so a
                        // saved sequence still gets a fresh instance.
                        sequenceObj = null;
                    }
                }
                
                if ( _sequencesToRestore.ContainsKey( protoSequence.id ) && sequenceObj == null )
                {
                    CreateSequenceInstance( protoSequence );
                }
            }
        }
    }
    #endregion

    private void RegisterListeners()
    {
        SVSequence.SequenceEvent += OnSequenceEvent;
    }

    /// <summary>
    /// Calling this more than once has no effect, because the stored enumerator is reused as the
    /// guard.
    /// </summary>
    public void StartSequenceUpdate()
    {
        if ( _sequenceUpdateLoop == null )
        {
            _sequenceUpdateLoop = UpdateSequenceLoop();
            StartCoroutine( _sequenceUpdateLoop );
        }
    }



#region ProtoExpression
    /// <summary>
    /// Exposes SequenceCompletionCount (returns an int) and SequenceIsComplete (returns a bool) to
    /// proto expressions, each taking a sequenceId string.
    /// </summary>
    [ProtoExpressionMethodTableSetup]
    private static void ProtoExpressionInit() {
        ProtoExpression.RegisterFunction( "SequenceCompletionCount", SequenceCompletionCount ).ReturnsInt().TakesString( "sequenceId" );
        ProtoExpression.RegisterFunction( "SequenceIsComplete", SequenceIsComplete ).ReturnsBool().TakesString( "sequenceId" );
    }

    /// <summary>
    /// Returns 0 for unknown ids or when no manager instance exists.
    /// </summary>
    public static int SequenceCompletionCount( string sequenceId ) {
        int completions = 0;

        if (Instance != null && Instance._completedSequences.ContainsKey( sequenceId ) ) {
            completions = Instance._completedSequences[sequenceId];
        }

        return completions;
    }

    public static ProtoExpression.Variant SequenceCompletionCount( ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args ) {
        // The first expression argument is cast to a string sequence id.
        string id = (string)args[0];
        return SequenceCompletionCount( id );
    }

    public static ProtoExpression.Variant SequenceIsComplete( ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args ) {
        bool isComplete = false;
        if (Instance != null) {
            string id = (string)args[0];
            isComplete = Instance._completedSequences.ContainsKey( id );
        }

        return isComplete;
    }
#endregion ProtoExpression


    #region IUserBlobCallbacks
    /// <summary>
    /// Saves two maps: active sequence ids mapped to their checkpoint node, skipping noSave
    /// sequences, and completed ids mapped to their counts. A map is omitted when its source is
    /// empty, but the active map is still written empty when every active sequence is noSave.
    /// </summary>
    public BlobSaveDictionary GetBlobDataToSave()
    {
        BlobSaveDictionary blobData = new BlobSaveDictionary();

        if ( _activeSequences.Count > 0 )
        {
            BlobSaveDictionary activeSequencesSave = new BlobSaveDictionary();
            for ( int i = 0; i < _activeSequences.Count; i++ )
            {
                if ( IgnoreSave( _activeSequences[i] ) )
                {
                    continue;
                }
                activeSequencesSave.Add( _activeSequences[i].SequenceId, _activeSequences[i].CheckpointNode );
            }
            blobData.Add( ACTIVE_SEQUENCES_KEY, activeSequencesSave );
        }

        if ( _completedSequences.Count > 0 )
        {
            BlobSaveDictionary completedSequencesSave = new BlobSaveDictionary();
            foreach ( KeyValuePair<string, int> kvp in _completedSequences )
            {
                completedSequencesSave.Add( kvp.Key, kvp.Value );
            }
            blobData.Add( COMPLETED_SEQUENCES_KEY, completedSequencesSave );
        }

        return blobData;
    }

    #region IUserBlobCallbacksBase
    /// <summary>
    /// In visit mode, saved progress is ignored entirely; so is a reload once started (the home city
    /// coming back after a visit), since the manager kept its sequences meanwhile.
    /// </summary>
    public void RestoreFromBlobData( Dictionary<string, object> membersAndValues )
    {
        if ( SVVisitModeManager.VisitMode || _started )
        {
            return;
        }

        if ( membersAndValues.ContainsKey( ACTIVE_SEQUENCES_KEY ) )
        {
            var activeSequencesData = membersAndValues[ACTIVE_SEQUENCES_KEY] as Dictionary<string, object>;
            if ( activeSequencesData != null )
            {
                foreach ( string sequenceId in activeSequencesData.Keys )
                {
                    // Saved numbers come back boxed as long, so they are unboxed to long and then
                    // narrowed; unboxing straight to int would throw InvalidCastException.
                    int restoreNodeIndex = (int)(long)activeSequencesData[sequenceId];

                    _sequencesToRestore.Add( sequenceId, restoreNodeIndex );
                }
            }
        }

        if ( membersAndValues.ContainsKey( COMPLETED_SEQUENCES_KEY ) )
        {
            var completedSequencesData = membersAndValues[COMPLETED_SEQUENCES_KEY] as Dictionary<string, object>;
            if ( completedSequencesData != null )
            {
                foreach ( string sequenceId in completedSequencesData.Keys )
                {
                    int completions = (int) (long)completedSequencesData[sequenceId];
                    _completedSequences.Add( sequenceId, completions );
                }
            }
        }
    }

    // filters out Tutorial Sequences (nosave) from being saved
    bool IgnoreSave( SVSequence sequence )
    {
        // When data was never assigned, the proto record is looked up by SequenceId; a sequence
        // with no proto record is saved.
        ProtoSequence protoData = sequence.data;
        if (sequence.data == null) {
            protoData = SVProtoDatabase.GetDataByTypeAndId<ProtoSequence>( sequence.SequenceId );
        }

        return protoData != null && protoData.noSave;
    }
    #endregion  //IUserBlobCallbackBase

    #endregion //IUserBlobCallbacks
}
