/*
 * Records every engine object found by repeated whole-heap scans, keyed by instance id, so it can
 * report memory per section and category and show what was created or freed between dumps.
 * TakeSample stamps each found object's AssetStat with a rising sample counter, and a record whose
 * stamp is below the counter counts as freed. The summary, detail-list and CSV dump methods all
 * filter on that stamp. EnterSection, PushSection and PopSection take a sample before switching
 * the current section, which becomes the birth section of newly seen objects. The Categorize
 * methods walk object references and static fields and overwrite the category of each record they
 * reach. Separate helpers log texture size estimates, per-type counts and per-frame instance
 * changes through Debug.Log.
 */
using System.Runtime.CompilerServices;
#pragma warning disable 1591
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;


/// <summary>
/// Not intended for release version but for device testing to measure memory use in detail.
/// Samples the current objects in memory and keeps a cache between dumps, so it can give per-frame usage and changes.
/// </summary>

public class DetailedMemoryStats : MonoBehaviour
{

    // -------- PERSISTED SETTINGS

    /// <summary> Use this to control whether the object is active. Using enabled field directly can cause errors. Use PersistedSampling to skip the sample collection per frame but still allow dump. </summary>
    public bool PersistedEnabled
    {
        // Reads an int keyed by the runtime type name plus "Enabled". A missing key reads as 0, so
        // the component stays disabled until PersistedEnabled is set true once. A subclass gets
        // its own key because GetType() returns the derived type.
        get { return (PlayerPrefs.GetInt(GetType().Name + "Enabled", 0) != 0); }
        set 
        { 
            PlayerPrefs.SetInt(GetType().Name + "Enabled", value ? 1 : 0);
            // Assigning enabled lets Unity call OnEnable, which builds the log when sampling is
            // on. Turning off also drops all records through Cleanup, so enabling again starts a
            // fresh log in section "Startup".
            enabled = value;
            if (!value)
            {
                Cleanup();
            }
        }
    }

    /// <summary> Use this to control whether the object is active. Using enabled field directly can cause errors. Use PersistedEnabled to skip whole object including dumps. </summary>
    public bool PersistedSampling
    {
        // The stored flag is inverted: 0 means sampling is on, so a key that was never written
        // reads as on. With sampling off, OnEnable does not build the log, memoryLog stays null,
        // and TakeSample and the section methods return at once.
        get { return (PlayerPrefs.GetInt(GetType().Name + "SampleEnabled", 0) == 0); }
        set 
        { 
            // Writes 0 for true and 1 for false, the inverted encoding the getter expects.
            PlayerPrefs.SetInt(GetType().Name + "SampleEnabled", value ? 0 : 1);
            if (value)
            {
                // OnEnable builds the log only when none exists, so turning sampling on again
                // keeps the existing records.
                OnEnable();
            }
            else
            {
                // Dropping the dictionaries makes the sampling and section methods no-ops.
                // DumpByCategory and SetDumpStart still call CheckInit, which starts a new empty
                // log.
                Cleanup();
            }
        }
    }


    protected void Awake()
    {
        // Restores the persisted state before Unity would call OnEnable. When this sets false,
        // OnEnable and Update do not run.
        enabled = PersistedEnabled;
    }

    private void OnEnable()
    {
        // Both conditions are needed: memoryLog == null keeps existing records across a disable
        // and enable, and PersistedSampling keeps the log absent while sampling is persisted off.
        if (memoryLog == null && PersistedSampling)
        {
            Init();
        }
    }

    /// <summary>
    /// Initializes the log if needed.
    /// </summary>
    private void CheckInit()
    {
        // Unlike OnEnable, this ignores PersistedSampling, so the dump entry points always have a
        // log to read.
        if (memoryLog == null)
        {
            Init();
        }
    }

	// Use this for initialization
	void Start () {
    }

    // subscribe to this to catch allocations...  .NET semantics
    public event Action<DetailedMemoryStats.AssetStat> onAllocation;


    /// <summary>
    /// Replaces both dictionaries and resets the section name. sectionStack and the sample counters
    /// keep their values.
    /// </summary>
    protected void Init()
    {
        memoryLog = new Dictionary<int, AssetStat>();
        sectionSummary = new Dictionary<string, AssetStat>();
        currentSection = "Startup";
    }

    protected void Cleanup()
    {
        // With memoryLog null the guarded methods return early. GetSectionDetails and
        // CategorizeObject do not check it, so Init must have run before they are called.
        memoryLog = null;
        sectionSummary = null;
        currentSection = null;
    }

    /// <summary>
    /// Builds the identity string stored in AssetStat.fqName and gameObject, also used as the root
    /// name by CategorizeSubtrees. The id prints as eight hex digits: an object "Rock" of type
    /// UnityEngine.Mesh with id 255 gives "N:Rock(UnityEngine.Mesh@000000FF)", and negative ids
    /// print as their two's-complement hex. Unity's == operator also treats destroyed objects as
    /// null, so they give "NULL".
    /// </summary>
    public static string pr(Object o)
    {
        if (o == null)
        {
            return "NULL";
        }
        else
        {
            return "N:"+ o.name + "("+ o.GetType() + "@"+o.GetInstanceID().ToString("X8") +")";
        }
    }

    public void EnterSection(string sectionName)
    {
        if (memoryLog == null)
        {
            return;
        }

        // Sampling before the switch files objects that appeared during the old section under that
        // old section. Only objects first seen by later samples get sectionName.
        TakeSample();

        currentSection = sectionName;
    }

    /// <summary>
    /// Birth section written into new records. Init replaces this initial value with "Startup".
    /// </summary>
    private string currentSection = "NotYetDefined";
    /// <summary>
    /// Saved outer sections for PushSection and PopSection. Init and Cleanup do not clear it.
    /// </summary>
    private List<string> sectionStack = new List<string>();

    public void PushSection(string sectionName)
    {
        if (memoryLog == null)
        {
            return;
        }

        TakeSample();

        // The outer section is saved so PopSection can restore it, so pushes and pops must pair
        // up.
        sectionStack.Add(currentSection);
        currentSection = sectionName;
    }

    public void PopSection()
    {
        if (memoryLog == null)
        {
            return;
        }

        TakeSample();

        // Restores the most recently pushed section. With an empty stack the index is -1 and the
        // list indexer throws ArgumentOutOfRangeException.
        currentSection = sectionStack[sectionStack.Count - 1];
        sectionStack.RemoveAt(sectionStack.Count - 1);
    }

    /// <summary>
    /// Ever-increasing counter stamped into records. TakeSample and each Categorize entry point
    /// raise it, and a record whose sampleCount is below it is treated as freed.
    /// </summary>
    private int sampleCount = 0;
    /// <summary>
    /// dumpStart and lastDumpStart hold the counter at the last two SetDumpStart calls, and
    /// lastDumpEnd holds it at the end of the last DumpByCategory. The diff dump compares record
    /// stamps against these values.
    /// </summary>
    private int dumpStart = 0;
    private int lastDumpEnd = 0;
    private int lastDumpStart = 0;

    public void SetDumpStart()
    {
        CheckInit();
        // Shifts the window: calls made at counter 5 and then at 12 leave lastDumpStart 5 and
        // dumpStart 12.
        lastDumpStart = dumpStart;
        dumpStart = sampleCount;
    }

    public void TakeSample()
    {
        if (memoryLog == null)
        {
            return;
        }

        // The increment comes before the scan, so every object found now carries a stamp equal to
        // the new counter. Anything not found keeps an older stamp and drops out of the live
        // views.
        sampleCount++;

        // FindObjectsOfTypeAll returns loaded assets and hidden objects as well as scene objects.
        // Update calls this every frame, so its cost grows with the object count.
        Object[] allObjects = Resources.FindObjectsOfTypeAll(typeof(Object));
        for (int i = 0; i < allObjects.Length; i++)
        {
            SampleOne(allObjects[i]);            
        }
    }


    private GameObject GetGameObject(Object o)
    {
        // Returns the object itself for a GameObject, the owning GameObject for a Component, and
        // null for assets such as meshes or textures.
        GameObject go = o as GameObject;
        if (go != null)
        {
            return go;
        }

        Component co = o as Component;
        if (co != null)
        {
            return co.gameObject;
        }

        return null;
    }

    private string GetDebugName(Object o)
    {
        if (o == null)
            return "NULL";

        // Same shape as pr, but without the "N:" prefix and with the id in decimal.
        return o.name + "(" + o.GetType() + "@" + o.GetInstanceID() + ")";
    }

    private string GetGameObjectName(Object o)
    {
        GameObject go = GetGameObject(o);
        return GetDebugName(go);
    }

    private string GetGameObjectRootName(Object o)
    {
        GameObject go = GetGameObject(o);
        int cycleCheck = 0;
        // Climbs transform parents to the top of the hierarchy. The counter stops the climb after
        // about a hundred steps and returns a fixed marker instead of looping.
        while (go != null && go.transform != null && go.transform.parent != null)
        {
            go = go.transform.parent.gameObject;
            if (cycleCheck++ > 100)
            {
                return "UNEXPECTED_CYCLE";
            }
        }
        return GetDebugName(go);
    }


    private void SampleOne(UnityEngine.Object o)
    {        
        // Records are keyed by instance id, so a repeat sighting of the same id only refreshes the
        // stamp.
        int instanceID = o.GetInstanceID();

        // AssetStat is a struct and TryGetValue hands back a copy, so every change below must be
        // written back into memoryLog at the end.
        AssetStat record;

        if (!memoryLog.TryGetValue(instanceID, out record))
        {
            if (string.IsNullOrEmpty(o.name))
            {
                // Writes a generated name onto the engine object itself, so later samples and the
                // engine see the same name. The id is in hex, at least four digits.
                o.name = "MOC-UNNAMED-"+instanceID.ToString("X4");
            }
            record.name = o.name;
            record.fqName = pr(o);
            record.type = o.GetType().Name;
            // Size is measured only when the object is first seen. Later growth of the same object
            // does not change the record.
            record.byteSize = Profiler.GetRuntimeMemorySize(o);
            record.allocatedInSection = currentSection;
            // New records start as UNCATEGORIZED. The "[Unknown]/" fallback in the summaries
            // applies only if CategorizeObject later stores a null or empty category.
            record.category = UNCATEGORIZED;            
            record.gameObject = pr(o);// double as name
            // Handlers run before the stamp fields are set, so they receive a copy with
            // sampleCount and sampleCountAtBirth still 0. The call happens once per newly seen id.
            if (onAllocation != null)
            {
                // allows people to dynamically track allocations without dumping huge lists...
                onAllocation(record);
            }            

            record.sampleCount = sampleCount;
            // Birth and last-seen stamps start equal. The diff dump uses the birth stamp to find
            // objects created since the previous dump.
            record.sampleCountAtBirth = sampleCount;
        }
        else
        {
            record.sampleCount = sampleCount;
        }

        // Write-back of the struct copy; without it the new record or the refreshed stamp would be
        // lost.
        memoryLog[instanceID] = record;
    }

    private const string UNCATEGORIZED = "UNCATEGORIZED";
    
    /// <summary>
    /// Cache of the last GetSectionSummary result, rebuilt on every call unless the log is empty.
    /// </summary>
    private Dictionary<string, AssetStat> sectionSummary;

    /// <summary>
    /// Return a summary of the sum of all allocations by section, in the sampled size at the current sample index.
    /// </summary>
    /// <returns></returns>
    public Dictionary<string, AssetStat> GetSectionSummary()
    {
        // Returns null when there is no log. Returns the cached dictionary, which is empty after
        // Init, when the log has no records.
        if (memoryLog == null)
        {
            return null;
        }

        if (memoryLog.Count == 0)
        {
            return sectionSummary;
        }

        // Groups live records by category, using the first record of each group as the running
        // total and reusing sampleCount as the item count. For example, live records of 100 and 50
        // bytes in category "UI" give one entry with byteSize 150 and sampleCount 2. The other
        // fields keep the first record's values.
        sectionSummary = new Dictionary<string, DetailedMemoryStats.AssetStat>();

        // make another pass for only items still existing
        foreach (AssetStat record in memoryLog.Values)
        {
            // Only records stamped by the latest sample or categorize pass count, so the result
            // reflects the last scan alone.
            if (record.sampleCount < sampleCount) continue; // freed

            // An empty category falls back to the birth section, for example "[Unknown]/Startup",
            // so those totals still split by section.
            string category = !string.IsNullOrEmpty(record.category) ? record.category : ("[Unknown]/" + record.allocatedInSection);
            AssetStat totalRecord;
            if (!sectionSummary.TryGetValue(category, out totalRecord))
            {
                totalRecord = record;
                totalRecord.sampleCount = 1;
                totalRecord.category = category;
            }
            else
            {
                totalRecord.byteSize += record.byteSize;
                totalRecord.sampleCount++;
            }
            sectionSummary[category] = totalRecord;
        }

        return sectionSummary;
    }

    /// <summary>
    /// Return all details, organized by category
    /// </summary>
    /// <returns></returns>
    public Dictionary<string, List<AssetStat>> GetSectionDetails()
    {
        // Reads memoryLog without a null check, so the log must exist; DumpByCategory ensures this
        // through CheckInit.
        Dictionary<string, List<AssetStat>> byCategory = new Dictionary<string, List<DetailedMemoryStats.AssetStat>>();
        foreach (AssetStat record in memoryLog.Values)
        {
            if (record.sampleCount < sampleCount) continue; // freed

            string category = !string.IsNullOrEmpty(record.category) ? record.category : ("[Unknown]/" + record.allocatedInSection);
            List<AssetStat> catRecords;
            if (!byCategory.TryGetValue(category, out catRecords))
            {
                catRecords = new List<DetailedMemoryStats.AssetStat>();
            }
            catRecords.Add(record);
            byCategory[category] = catRecords;
        }

        // sort by size in each category
        foreach (List<AssetStat> catRecords in byCategory.Values)
        {
            // Comparing p2 to p1 sorts each list by byteSize, largest first.
            catRecords.Sort(delegate(AssetStat p1, AssetStat p2)
            {
                return p2.byteSize.CompareTo(p1.byteSize);
            });
        }

        return byCategory;
    }


    /// <summary>
    /// Returns true if already tagged.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="category"></param>
    /// <param name="objectRoot"></param>
    /// <returns></returns>
    public bool CategorizeObject(UnityEngine.Object o, string category, string objectRoot)
    {
        // Overwritten below. The method returns true when the record already carried the current
        // stamp, meaning this pass has visited it.
        bool toRet = true;

        int instanceID = o.GetInstanceID();
        AssetStat record;
        // SampleOne inserts a record for an unseen id, so this loop normally runs once. The record
        // is born in the current section and fires onAllocation.
        while (!memoryLog.TryGetValue(instanceID, out record))
        {
            // not yet allocated but assume it is monitored...
            SampleOne(o);
        }
        // The category is overwritten even on a repeat visit, so across passes the last pass that
        // reaches an object decides its category.
        record.category = category;
        toRet = (record.sampleCount == sampleCount); // already tagged if this is true...
        // Stamping marks the object as visited for the rest of this pass. It also makes the object
        // count as live in the summaries.
        record.sampleCount = sampleCount; // make sure it is updated now...
        if (objectRoot != null)
        {
            // Only the first non-null root is kept. A later pass with a different root leaves it
            // unchanged, unless the stored value is the "NULL" marker that pr produces.
            if (record.objectRoot == null || record.objectRoot.Equals("NULL"))
            {
                record.objectRoot = objectRoot;
            }
        }
        memoryLog[instanceID] = record;

        return toRet;
    }

    public int DumpByCategory(bool useShortForm, bool useDiffSinceLastSample, Action<string> handleOutput)
    {
        CheckInit();
        // Detail lists hold only records stamped with the current counter, sorted by size within
        // each category.
        Dictionary<string, List<AssetStat>> byCategory = GetSectionDetails();

        if (useShortForm)
        {
            // The short form has four columns; the long form below has eight. GetSummaryLine
            // matches both counts.
            handleOutput("Category,FQName,Type,Size");
        }
        else
        {
            // dump organized by category (these are just flat)
            handleOutput("Category,AllocRegion,Name,FQName,Type,Size,GameObjectName,RootObjName");
        }

        int numLogged = 0; // number non-trivial / item not deleted...

        string lineItem = string.Empty;
        long totalMem = 0;
        foreach (List<AssetStat> catRecords in byCategory.Values)
        {
            foreach (AssetStat record in catRecords)
            {
                // Full mode shows every live record. In diff mode a live record is shown only if
                // it was born after the previous dump ended. For example, with sampleCount 10 and
                // lastDumpEnd 6, a live record born at 8 is shown and one born at 4 is not.
                bool show = (!useDiffSinceLastSample ? record.sampleCount >= sampleCount : ((record.sampleCount >= sampleCount && record.sampleCountAtBirth > lastDumpEnd) || (record.sampleCount < sampleCount && !(record.sampleCount < lastDumpStart))));
                if (show)
                {
                    // A negative size marks freed rows and makes totalMem the net change in bytes
                    // in diff mode.
                    int size = record.sampleCount < sampleCount ? -record.byteSize : record.byteSize; // mark delete with negative size

                    numLogged++;
                    totalMem += size;

                    if (useShortForm)
                    {
                        // Fields are written without quoting or escaping, and TrimEnd removes only
                        // trailing carriage returns.
                        lineItem = string.Format("{0},{1},{2},{3}",
                            record.category,
                            record.fqName,
                            record.type,
                            size
                            ).TrimEnd("\r".ToCharArray()); // attributes can't have newlines
                    }
                    else
                    {
                        lineItem = string.Format("{0},{1},{2},{3},{4},{5},{6},{7}",
                            record.category,
                            record.allocatedInSection,
                            record.name,
                            record.fqName,
                            record.type,
                            size,
                            record.gameObject,
                            record.objectRoot
                            ).TrimEnd("\r".ToCharArray()); // attributes can't have newlines
                    }

                    handleOutput(lineItem);
                }
            }
        }


        if (useDiffSinceLastSample)
        {
            // we only know which things we stopped tracking due to a sample count being out of date
            // this means we need to look for items that did not get matched with things we encountered
            foreach (AssetStat record in memoryLog.Values)
            {
                // Freed records come from this scan of the whole log: a stamp below the counter
                // but not below lastDumpStart. With lastDumpStart 5 and sampleCount 10, a record
                // last seen at 7 prints with a negative size and one last seen at 3 is omitted.
                bool show = (record.sampleCount < sampleCount && !(record.sampleCount < lastDumpStart));
                if (show)
                {
                    int size = record.sampleCount < sampleCount ? -record.byteSize : record.byteSize; // mark delete with negative size
                    numLogged++;
                    totalMem += size;

                    if (useShortForm)
                    {
                        lineItem = string.Format("{0},{1},{2},{3}",
                            record.category,
                            record.fqName,
                            record.type,
                            size
                            ).TrimEnd("\r".ToCharArray()); // attributes can't have newlines
                    }
                    else
                    {
                        // Long-form freed rows carry three columns beyond the header: the current
                        // counter, the last-seen stamp and the birth stamp.
                        lineItem = string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}",
                            record.category,
                            record.allocatedInSection,
                            record.name,
                            record.fqName,
                            record.type,
                            size,
                            record.gameObject,
                            record.objectRoot,
                            sampleCount,
                            record.sampleCount,
                            record.sampleCountAtBirth
                            ).TrimEnd("\r".ToCharArray()); // attributes can't have newlines
                    }
                    handleOutput(lineItem);
                }
            }
        }

        // The final row holds the net or total byte count in its first column.
        string summaryLine = GetSummaryLine(useShortForm, numLogged, totalMem);

        handleOutput(summaryLine);

        // Marks where this dump ended. The next diff dump shows live objects born after this
        // counter.
        lastDumpEnd = sampleCount;

        return numLogged;
    }

    private static string GetSummaryLine(bool useShortForm, int numLogged, long totalMem)
    {
        string toRet = string.Empty;

        string levelName = string.Empty;
        string envName = string.Empty;
        string playerName = string.Empty;
        if (useShortForm)
        {
            // used to make string.format fit more reasonably...
            toRet = string.Format("{0},{1},{2},{3}", 
                totalMem, 
                levelName, 
                "TOTAL", 
                0);
        }
        else
        {
            // Eight columns to line up with the long header. The level, player and environment
            // names are empty strings here.
            toRet = string.Format("{0},{1},{2},{3},{4},{5},{6},{7}", 
                totalMem, 
                "SECTION_SUMMARY_TO_DO",
                "TOTAL",
                levelName, 
                "TOTAL", 
                0,
                "player=" + playerName,
                "env=" + envName
                );
        }

        return toRet;
    }

    /// <summary>
    /// Builds the line sink that DumpByCategory writes to. With a stream, lines containing "_DUMP"
    /// go to altHandler and all other lines go to the stream. Without a stream, lines go to
    /// Console.WriteLine when useSystemConsole is set; otherwise every line goes to altHandler.
    /// </summary>
    public static Action<string> GetMemoryLogger(StreamWriter fileStream, 
        bool useSystemConsole, 
        bool useShortForm,
        Action<string> altHandler)
    {
        Action<string> handler;
        if (fileStream == null)
        {
            handler = (mesg) =>
            {
                if (useSystemConsole)
                {
                    Console.WriteLine(mesg);
                }
                else
                {
                    if (mesg.Contains("_DUMP"))
                    {
                        altHandler(mesg);
                    }
                    else
                    {
                        altHandler(mesg);
                    }
                }

            };
        }
        else
        {
            handler = (mesg) =>
            {
                if (mesg.Contains("_DUMP"))
                {
                    altHandler(mesg);
                }
                else
                {
                    // The stream is neither flushed nor closed here; the caller owns it and its
                    // lifetime.
                    fileStream.WriteLine(mesg);
                }
            };
        }

        return handler;
    }


    public void DumpByCategory()
    {
        // Shifts the dump window before dumping, so a later diff dump compares against this point.
        SetDumpStart();

        // will only do something if logger is on...
        bool useFile = false;
        bool useShortForm = false;
        // to console may cause console to be bogged with trash if we are having this run each 'frame' with the category sizer...
        Action<string> handler = GetMemoryLogger(null, useFile, useShortForm, (string str) => { });

        // Full, non-diff long form, so every live record is listed.
        DumpByCategory(false, false, handler);
    }
    /// <summary>
    /// Value type stored per instance id. Callers receive copies, so any edit must be written back
    /// into memoryLog.
    /// </summary>
    public struct AssetStat
    {
        public string allocatedInSection;
        public string category;
        public string name;
        // fully qualified name for when we have hierarchical objects
        public string fqName;
        public string type;
        /// <summary>
        /// Bytes from Profiler.GetRuntimeMemorySize at first sighting. GetSectionSummary reuses
        /// this field for category totals.
        /// </summary>
        public int byteSize;        
        /// <summary>
        /// Lower than the class counter means freed. GetSectionSummary reuses the field as the item
        /// count of a category.
        /// </summary>
        public int sampleCount;             // last seen
        public int sampleCountAtBirth;      // first seen
        public string gameObject; // also used for name, if a true game object...
        public string objectRoot; // to link the component back to the object...
    }


    #region Handle in-memory analysis of asset categories

    /// <summary>
    /// Maps instance id to record. It is null whenever sampling is off, which makes the guarded
    /// methods return early.
    /// </summary>
    private Dictionary<int, AssetStat> memoryLog;

    private void Update()
    {
        // The D key dumps before this frame's sample, so the dump reflects the stamps from the
        // previous frame or categorize pass.
        if (Input.GetKeyUp(KeyCode.D))
        {
            DumpByCategory();
        }
        TakeSample();

        DoMonitorClass();
    }

    /// <summary>
    /// Material texture properties followed by GetReferenceChildren. Textures bound under other
    /// property names are not reached by the walk.
    /// </summary>
    private static string[] textureNames = { "_MainTex", "_DamageTex", "_LitTex" };

    /// <summary>
    /// Returns the outgoing edges of one object for the categorize walk, chosen by runtime type. A
    /// GameObject yields its components and child GameObjects, a MonoBehaviour its Unity object
    /// fields, a MeshFilter its shared mesh, a Renderer its shared materials, a Material its listed
    /// textures and shader, and an AudioSource its clip. Other objects yield an empty list. The
    /// list can hold nulls and duplicates; CategorizeRecursive skips nulls and CategorizeObject
    /// stops repeats.
    /// </summary>
    public static List<Object> GetReferenceChildren(Object o, int level, System.Text.StringBuilder log)
    {
        List<Object> toRet = new List<Object>();

        GameObject go = o as GameObject;
        if (go != null)
        {
            // GetComponents includes the Transform, so the walk reaches it too.
            Component[] components = go.GetComponents(typeof(Component));
            foreach (Component co in components)
            {
                toRet.Add(co);
            }
            // skip looking at resources, just objects in the scene root (root objects)
            for (int i = 0; i < go.transform.childCount; i++)
            {
                toRet.Add(go.transform.GetChild(i).gameObject);
            }
        }
        else
        {
            MonoBehaviour mb = o as MonoBehaviour;
            if (mb != null)
            {
                Type t = mb.GetType();
                // Includes static and private fields. Private fields declared in base classes are
                // not returned by this call.
                FieldInfo[] fields = t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                foreach (FieldInfo member in fields)
                {
                    if (log != null)
                    {
                        for (int i = 0; i < level; i++)
                        {
                            log.Append("\t");
                        }
                        log.AppendLine("field:"+member.Name);
                    }

                    // A referenced MonoBehaviour is replaced by its GameObject, so the walk
                    // continues through every component of that object.
                    if (typeof(MonoBehaviour).IsAssignableFrom(member.FieldType))
                    {
                        // these would be referenced in scene probably
                        MonoBehaviour next = (MonoBehaviour)member.GetValue(mb);
                        if (next != null)
                        {
                            toRet.Add(next.gameObject);
                        }
                        // For a static field GetValue ignores the instance, so both reads return
                        // the same value and it is added twice. The repeat visit stops at
                        // CategorizeObject.
                        if (member.IsStatic)
                        {
                            next = (MonoBehaviour)member.GetValue(null);
                            if (next != null)
                            {
                                toRet.Add(next.gameObject);
                            }
                        }
                    }
                    else if (typeof(UnityEngine.Object).IsAssignableFrom(member.FieldType))
                    {
                        Object next = (Object)member.GetValue(mb);
                        // Added without a null check; CategorizeRecursive drops null children.
                        toRet.Add(next);
                        if (member.IsStatic)
                        {
                            next = (Object)member.GetValue(null);
                            if (next != null)
                            {
                                toRet.Add(next);
                            }
                        }
                    }
                    else if (typeof(System.Collections.Generic.IEnumerable<UnityEngine.Object>).IsAssignableFrom(member.FieldType))
                    {
                        IEnumerable<Object> next = (IEnumerable<Object>)member.GetValue(mb);
                        if (next != null)
                        {
                            foreach (Object o2 in next)
                            {
                                toRet.Add(o2);
                            }
                        }
                        if (member.IsStatic)
                        {
                            next = (IEnumerable<Object>)member.GetValue(null);
                            if (next != null)
                            {
                                foreach (Object o2 in next)
                                {
                                    toRet.Add(o2);                                    
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                MeshFilter mf = o as MeshFilter; // do we need meshfilter, does renderer have mesh?
                if (mf != null)
                {
                    toRet.Add(mf.sharedMesh);                    
                }
                else
                {
                    Renderer r = o as Renderer;
                    if (r != null)
                    {
                        // Uses sharedMaterials so the walk does not create per-renderer material
                        // copies.
                        foreach (Material m in r.sharedMaterials)
                        {
                            toRet.Add(m);
                        }
                    }
                    else
                    {
                        Material m = o as Material;
                        if (m != null)
                        {
                            foreach (string texname in textureNames)
                            {
                                // HasProperty guards GetTexture for shaders that lack the
                                // property.
                                if (m.HasProperty(texname))
                                {
                                    Texture t2 = m.GetTexture(texname);
                                    if (t2 != null)
                                    {
                                        toRet.Add(t2);
                                    }
                                }
                            }
                            if (m.shader != null)
                            {
                                toRet.Add(m.shader);
                            }
                        }
                        else
                        {
                            AudioSource au = o as AudioSource;
                            if (au != null)
                            {
                                toRet.Add(au.clip);
                            }
                        }
                    }
                }
            }
        }

        return toRet;
    }

    /// <summary>
    /// Help attribute all memory used by a given tree to a given category.
    /// 
    /// We mark the type being tested with current sample count, and in teh dump routine, we skip looking
    /// at instances whose mem sample index is not current, because it has been counted already as part
    /// of a tree. Sample count must be made more selective to how much overlap there is...
    /// </summary>
    /// <param name="o"></param>
    /// <param name="category"></param>
    private void CategorizeRecursive(Object o, string category, int level, System.Text.StringBuilder log, string rootObjectName)
    {
        // Depth-first walk that stamps and categorizes o, then recurses into GetReferenceChildren
        // at level + 1. The stamp makes a second visit to any object in the same pass return
        // early, which ends cycles such as parent and child references.
        if (o == null)
        {
            return;
        }

        if (log != null)
        {
            for (int i = 0; i < level; i++)
            {
                log.Append("\t");
            }
            log.Append(o.GetInstanceID()+" : "+o.name+" : "+o.GetType().Name);
        }

        // True means this pass already stamped o, so its subtree has been or is being walked. Its
        // category has still been overwritten.
        bool togo = CategorizeObject(o, category, rootObjectName);
        if (togo)
        {
            if (log != null)
            {
                log.AppendLine("-- skip: "+sampleCount);
            }
            return;
        }

        if (log != null)
        {
            // Ends the log line begun above for nodes that are expanded.
            log.AppendLine();            
        }

        // these are the childrent of a node in the object graph...
        List<Object> children = GetReferenceChildren(o, level, log);        
        foreach (Object child in children)
        {
            if (child != null)
            {
                CategorizeRecursive(child, category, level + 1, log, rootObjectName);
            }
        }
    }

    /// <summary>
    /// Walk the reference tree under this object marking all reference memory as belonging to a category
    /// </summary>
    /// <param name="o"></param>
    /// <param name="category"></param>
    public void CategorizeSubtree(Object o, string category, bool debugPrint = false)
    {
        // extra count in here because the static fields may also collect the same items in static fields and we don't want
        // to off by one...
        sampleCount++;
        // The counter was raised first, which makes every record stale, so CategorizeObject treats
        // each object as unvisited once in this pass. Until the next TakeSample, records this walk
        // does not reach look freed to the summary, detail and dump methods.
        System.Text.StringBuilder sb = null;
        if (debugPrint)
        {
            sb = new System.Text.StringBuilder();
        }

        // The root name is null, so objects first reached here keep objectRoot empty until a later
        // pass supplies one. A null o returns at once.
        CategorizeRecursive(o, category, 0, sb, null);
    }

    /// <summary>
    /// Walk the reference tree under a set of objects contributing to that category.
    /// </summary>
    /// <param name="o"></param>
    /// <param name="category"></param>
    public void CategorizeSubtrees(System.Collections.IEnumerable list, string category, bool debugPrint = false)
    {
        // extra count in here because the static sets will also collect the same items in static fields and we don't want
        // to off by one...
        sampleCount++;
        System.Text.StringBuilder sb = null;
        if (debugPrint)
        {
            sb = new System.Text.StringBuilder();
        }

        // All items share one pass, so an object reachable from two items is walked once, under
        // whichever item reaches it first. Each item's pr string becomes objectRoot for records
        // that lack one. Items that are not Unity objects are ignored.
        foreach (object iter in list)
        {
            if (iter is Object)
                CategorizeRecursive((Object)iter, category, 0, sb, pr(iter as Object));
        }
    }

    /// <summary>
    /// Walks the static fields of a type, categorizing each Unity object found, then recurses into
    /// each field's type and the base type. typesTraversed holds every type visited in the pass, so
    /// each type is processed once and recursive type references end. Objects found in the statics
    /// of type T get the category "STATICS-" plus T's name.
    /// </summary>
    private void TraverseTypes(Type type, HashSet<Type> typesTraversed, string category, int level, System.Text.StringBuilder log, string rootObjectName)
    {
        if (!typesTraversed.Contains(type))
        {
            typesTraversed.Add(type);

            // Without FlattenHierarchy, statics declared on base classes are not returned; the
            // base-type recursion below reaches them. Only statics are requested, so
            // GetValue(null) needs no instance.
            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            foreach (FieldInfo member in fields)
            {
                // Read once to skip null fields; each branch reads the field again to cast it.
                object val = member.GetValue(null);
                if (val != null)
                {
                    if (typeof(MonoBehaviour).IsAssignableFrom(member.FieldType))
                    {
                        // these would be referenced in scene probably
                        MonoBehaviour next = (MonoBehaviour)member.GetValue(null);
                        if (next != null)
                        {
                            CategorizeRecursive(next, category, level + 1, log, rootObjectName);
                        }
                    }
                    else if (typeof(UnityEngine.Object).IsAssignableFrom(member.FieldType))
                    {
                        Object next = (Object)member.GetValue(null);
                        if (next != null) CategorizeRecursive(next, category, level + 1, log, rootObjectName);
                    }
                    else if (typeof(System.Collections.Generic.IEnumerable<UnityEngine.Object>).IsAssignableFrom(member.FieldType))
                    {
                        System.Collections.Generic.IEnumerable<Object> enumer = (System.Collections.Generic.IEnumerable<Object>)member.GetValue(null);
                        if (enumer != null)
                        {
                            foreach (Object o in enumer)
                            {
                                if (o != null)
                                    CategorizeRecursive(o, category, level + 1, log, rootObjectName);
                            }
                        }
                    }
                }

                // Recursion follows every field type, including primitive and string types, so the
                // first call can visit many types. System.Type fields are excluded.
                if (member != null && member.FieldType != null && member.FieldType != typeof(System.Type))
                {
                    TraverseTypes(member.FieldType, typesTraversed, "STATICS-" + member.FieldType.Name, level + 1, log, rootObjectName);
                }
            }

            if (type.BaseType != null)
                TraverseTypes(type.BaseType, typesTraversed, "STATICS-" + type.BaseType.Name, level, log, rootObjectName);
        }        
    }

    /// <summary>
    /// Check all static values in all classes whose instances are in this list of allocated resources, and attempt to attribute
    /// the memory to the current category.
    /// 
    /// Limitation: we are categorizing as the root of the subtree any objects found using a given instance of that type
    /// as a member. To correctly make things show properly, we would need to remove instances of non-type.
    /// </summary>
    /// <param name="objectList"></param>
    /// <param name="category"></param>
    public void CategorizeStaticsFromType(System.Collections.IEnumerable objectList, string category, bool debugPrint = false)
    {
        // extra count in here because the static sets will also collect the same items in static fields and we don't want
        // to off by one...
        sampleCount++;
        System.Text.StringBuilder sb = null;
        if (debugPrint)
        {
            sb = new System.Text.StringBuilder();
        }

        // One set for the whole list, so a type shared by several objects is scanned once, under
        // the root name of the first object of that type.
        HashSet<System.Type> typesTraversed = new HashSet<Type>();
        foreach (object iter in objectList)
        {
            if (iter is Object)
                TraverseTypes(iter.GetType(), typesTraversed, "STATICS-" + iter.GetType().Name, 0, sb, pr(iter as Object));
        }
    }




    /// <summary>
    /// Keeps one digit after the first '.', so 12.3456 gives "12.3" and 5 gives "5". In a culture
    /// whose decimal separator is not '.', no '.' is found and the full string is returned.
    /// </summary>
    private static string trim2(float num)
    {
        string toRet = num.ToString();
        int decIdx = toRet.IndexOf('.');
        if (decIdx < 0)
        {
            return toRet;
        }
        toRet = toRet.Substring(0, decIdx+2);
        return toRet;
    }

    private static string GetObjectDesc(Object o)
    {
        if (o == null)
        {
            return "NULL";
        }
        // Instance id in hex, padded to at least four digits.
        return "N="+o.name+"@"+o.GetInstanceID().ToString("X4");
    }

    /// <summary>
    /// Appends a size report to sb for either render textures or all other textures; sb must be
    /// non-null. Sizes are estimates in KB: pixels / 1024 times a bytes-per-pixel factor for the
    /// format, plus a third for mipmaps. The profiler's figure is summed separately. Entries are
    /// listed largest first, capped at maxToList unless it is negative.
    /// </summary>
    private void CountTheTextures(bool renderTextures, System.Text.StringBuilder sb, int maxToList)
    {
        object[] allTextures = Resources.FindObjectsOfTypeAll(typeof(Texture));
        int numTotalTextures = allTextures.Length;

        Hashtable typeNames_2_count = new Hashtable();
        Hashtable typeNames_2_sum = new Hashtable();

        // Multiplier for one step of 1024: bytes to KB, or KB to MB.
        float EXACT_BYTES = 1.0f / 1024.0f;

        float totalTextureMB = 0.0f;
        float totalProfilerMB = 0.0f;
        int countInThisCat = 0;
        for (int i = 0; i < numTotalTextures; i++)
        {
            object iter = allTextures[i];
            // rt is true when the object's kind matches the requested one, so the same loop serves
            // both passes.
            bool rt = (iter is RenderTexture) == renderTextures;
            if (!rt)
            {
                continue;
            }
            countInThisCat++;


            Texture t = iter as Texture;
            string fmt = "UNKNOWN";
            float sz = 0.0f;
            if (t != null)
            {
                int numPixels = t.width * t.height;
                // bytes per pixel is the ratio relative to 32bit RGBA...
                float memoryOverhead = 1.0f; // specific to format...
                bool hasMipmaps = false;
                Texture2D t2 = iter as Texture2D;
                if (t2 != null)
                {
                    TextureFormat f = t2.format;
                    fmt = f + "," + t.width+"x"+t.height+",mm=" + t2.mipmapCount + ",aniso="+t2.anisoLevel+",filterMode="+t2.filterMode;
                    // account for compression...
                    if (f == TextureFormat.RGBA32)
                    {
                        memoryOverhead *= 4.0f;
                    }
                    if (f == TextureFormat.Alpha8)
                    {
                        memoryOverhead *= 1.0f;
                    }
                    if (f == TextureFormat.ARGB4444)
                    {
                        memoryOverhead *= 2.0f;
                    }
                    if (f == TextureFormat.RGB24)
                    {
                        memoryOverhead *= 3.0f;
                    }
                    if (f == TextureFormat.ARGB32)
                    {
                        memoryOverhead *= 4.0f;
                    }
                    if (f == TextureFormat.RGB565)
                    {
                        memoryOverhead *= 2.0f;
                    }
                    if (f == TextureFormat.DXT1)
                    {
                        memoryOverhead /= 2.0f;
                    }
                    if (f == TextureFormat.DXT5)
                    {
                        memoryOverhead *= 1.0f;
                    }
                    // iPhone compressed texture formats.
                    if (f == TextureFormat.PVRTC_RGB2)
                    {
                        memoryOverhead /= 4.0f;
                    }
                    if (f == TextureFormat.PVRTC_RGBA2)
                    {
                        memoryOverhead /= 4.0f;
                    }
                    if (f == TextureFormat.PVRTC_RGB4)
                    {
                        memoryOverhead /= 2.0f;
                    }
                    if (f == TextureFormat.PVRTC_RGBA4)
                    {
                        memoryOverhead /= 2.0f;
                    }
                    if (f == TextureFormat.ETC_RGB4)
                    {
                        memoryOverhead /= 2.0f;
                    }
                    if (f == TextureFormat.ATC_RGB4)
                    {
                        memoryOverhead /= 2.0f;
                    }
                    if (f == TextureFormat.ATC_RGBA8)
                    {
                        memoryOverhead *= 1.0f;
                    }
                    if (f == TextureFormat.BGRA32)
                    {
                        memoryOverhead *= 4.0f;
                    }

                    // Any texture with more than one mip level gets the full one-third surcharge.
                    if (t2.mipmapCount > 1)
                    {
                        hasMipmaps = true;
                    }
                }


                // The profiler size is read for every texture but added to the MB total only when
                // positive.
                int runtimeMemBytes = Profiler.GetRuntimeMemorySize(t);

                RenderTexture rendTex = iter as RenderTexture;
                if (rendTex != null)
                {
                    RenderTextureFormat f = rendTex.format;
                    // Starts the factor over for render textures.
                    memoryOverhead = 1.0f;
                    fmt = f + "," + t.width + "x" + t.height;
                    // bytes per pixel is the ratio relative to 32bit RGBA...
                    if (f == RenderTextureFormat.ARGB32)
                    {
                        memoryOverhead *= 4.0f;
                    }
                    if (f == RenderTextureFormat.ARGB1555)
                    {
                        memoryOverhead *= 2.0f;
                    }
                    if (f == RenderTextureFormat.Depth)
                    {
                        memoryOverhead *= 2.0f;
                    }
                    if (f == RenderTextureFormat.ARGBHalf)
                    {
                        memoryOverhead *= 8.0f;
                    }
                    if (f == RenderTextureFormat.RGB565)
                    {
                        memoryOverhead *= 2.0f;
                    }
                    if (f == RenderTextureFormat.ARGB4444)
                    {
                        memoryOverhead *= 2.0f;
                    }
                    if (f == RenderTextureFormat.ARGB1555)
                    {
                        memoryOverhead *= 2.0f;
                    }
                    if (f == RenderTextureFormat.Default)
                    {
                        memoryOverhead *= 4.0f;
                    }
                    if (f == RenderTextureFormat.DefaultHDR)
                    {
                        memoryOverhead *= 8.0f;
                    }
                    if (f == RenderTextureFormat.ARGBFloat)
                    {
                        memoryOverhead *= 16.0f;
                    }
                    if (f == RenderTextureFormat.RGFloat)
                    {
                        memoryOverhead *= 8.0f;
                    }
                    if (f == RenderTextureFormat.RGHalf)
                    {
                        memoryOverhead *= 4.0f;
                    }
                    if (f == RenderTextureFormat.RFloat)
                    {
                        memoryOverhead *= 4.0f;
                    }
                    if (f == RenderTextureFormat.RHalf)
                    {
                        memoryOverhead *= 2.0f;
                    }
                    if (f == RenderTextureFormat.R8)
                    {
                        memoryOverhead *= 1.0f;
                    }
                    if (f == RenderTextureFormat.ARGBInt)
                    {
                        memoryOverhead *= 16.0f;
                    }
                    if (f == RenderTextureFormat.RGInt)
                    {
                        memoryOverhead *= 8.0f;
                    }
                    if (f == RenderTextureFormat.RInt)
                    {
                        memoryOverhead *= 4.0f;
                    }

                    if (rendTex.useMipMap)
                    {
                        hasMipmaps = true;
                    }

                    // Depth bits converted to bytes, with 24 bits rounded up to 4. Depth 24 adds 4
                    // to the factor and depth 16 adds 2.
                    int depthBytes = rendTex.depth / 8;
                    if (depthBytes == 3)
                    {
                        depthBytes = 4;
                    }
                    memoryOverhead += ((float)depthBytes * 1.0f);
                }


                // For example, a 1024x768 ARGB32 render texture with 24-bit depth gives 786432 /
                // 1024 = 768, times a factor of 8 = 6144 KB, which adds 6 MB to totalTextureMB.
                sz = numPixels * EXACT_BYTES;
                sz *= memoryOverhead;
                if (hasMipmaps)
                {
                    // The mip chain adds about a third: a 256x256 RGBA32 texture is 256 KB, or
                    // 341.3 KB with mipmaps.
                    sz += sz / 3.0f;
                }

                totalTextureMB += sz * EXACT_BYTES;
                if (runtimeMemBytes > 0)
                {
                    totalProfilerMB += runtimeMemBytes * EXACT_BYTES * EXACT_BYTES;
                }

                // The key includes the instance id, so each entry normally describes a single
                // texture.
                string tname = GetObjectDesc(t) + "["+"fmt="+fmt+"]";
                if (rendTex != null)
                {
                    tname = "RenderTexture: " + tname;
                }

                if (typeNames_2_count.ContainsKey(tname))
                {
                    float count = (float)typeNames_2_count[tname];
                    count++;
                    typeNames_2_count[t.GetType().Name] = count;
                    count = (float)typeNames_2_sum[tname];
                    count += sz;
                    typeNames_2_sum[tname] = count;
                }
                else
                {
                    typeNames_2_count[tname] = 1.0f;
                    typeNames_2_sum[tname] = sz;
                }
            }
        }

        Hashtable sortedSums = typeNames_2_sum;
        string output = "\nTEXTURES typeRenderTex=" + renderTextures + " #"+countInThisCat+" of " + numTotalTextures + " total, " + trim2(totalTextureMB) + "MB : ";
        if (totalProfilerMB > 10.0f) // only mention if it is material
        {
            output = output + "Profiler="+trim2(totalProfilerMB)+"MB : ";
        }
        output = output + "\n";

        List<DictionaryEntry> myList = new List<DictionaryEntry>(sortedSums.Count);
        foreach (DictionaryEntry entry in sortedSums)
        {
            myList.Add(entry);
        }

        // put sums in descending order
        myList.Sort(delegate(DictionaryEntry x, DictionaryEntry y) {
            // Negating the comparison of the boxed float sizes sorts largest first.
            IComparable xcomp = x.Value as IComparable;
            if (xcomp != null)
            {
                return -xcomp.CompareTo(y.Value);
            }
            else
            {
                return 0;
            }
        });

        // build the result lines
        int colCount = 0;
        foreach (DictionaryEntry tex in myList)
        {
            // A negative maxToList lists everything. Otherwise at most maxToList rows are written,
            // followed by a stop notice.
            if (maxToList >= 0 && colCount >= maxToList)
            {
                output = output + "STOPPING list at maxToList=" + maxToList+"\n";
                break;
            }

            string texName = tex.Key.ToString();
            float num = (float)tex.Value;
            // Sizes over 999 KB print in MB, so 6144 prints as "6MB".
            if (num > 999.0f)
            {
                // Row index padded to six digits, such as "000003".
                output = output + colCount.ToString("D6") + " " + texName + ", sz=" + trim2(num * EXACT_BYTES) + "MB, \n";
            }
            else
            {
                output = output + colCount.ToString("D6") + " " + texName + ", sz=" + trim2(num) + "KB, \n";
            }
            colCount++;
        }
        sb.AppendLine(output);
    }

    public void CountTextures(System.Text.StringBuilder sb, int maxToList)
    {
        // Non-render pass first, then the render-texture pass, both into the same builder.
        CountTheTextures(false, sb, maxToList);
        CountTheTextures(true, sb, maxToList);
    }



     protected System.Collections.IEnumerator TestReleaseStaticsCoroutine()
     {
     	yield return null;
     }
     
     protected void DoTestReleaseStatics()
     {
     	StartCoroutine(TestReleaseStaticsCoroutine());
     }
     
     public static void TestReleaseStatics()
     {
     }

    /// <summary>
    /// Track which types for which we need to monitor number of instances...  
    /// </summary>
    private Type classToMonitor = typeof(GameObject);
    /// <summary>
    /// Set of instances seen on the previous monitored frame, keyed by object. It is null right
    /// after MonitorClass, so that frame lists every instance as added.
    /// </summary>
    private Hashtable priorMonitorClassCount;
    /// <summary>
    /// Remaining frames to log; -1 means monitoring is off.
    /// </summary>
    private int framesToMonitor = -1;

    /// <summary>
    /// Track instance count from frame to frame of the type(s) listed in MonitorClass
    /// Call MonitorClass("Type) to start / change monitoring. 
    /// </summary>
    private static Hashtable priorAllClassCount;
    /// <summary>
    /// Per-type count tables from the previous DeltaCountObjectsByClass call, one per mode. They
    /// are static, so all instances share them.
    /// </summary>
    private static Hashtable priorClassCount;

    /// <summary>
    /// Simply track when this type changes from frame to frame throuhh the monitor frames count...
    /// </summary>
    /// <param name="theClass"></param>
    public void MonitorClass(Type theClass)
    {
        classToMonitor = theClass;
        // Clearing the prior set makes the first monitored frame report every current instance.
        priorMonitorClassCount = null;
        // Monitoring runs while the counter is at least 0, so 100 gives 101 logged frames, with
        // values 100 down to 0.
        framesToMonitor = 100;
    }

    private void DoMonitorClass()
    {
        if (framesToMonitor < 0)
        {
            return;
        }
        framesToMonitor--;
        // Lookup by the monitored type includes assets and inactive objects, like the main sample.
        object[] allObjects = Resources.FindObjectsOfTypeAll(classToMonitor);
        int numFound = allObjects.Length;
        string output = "Frame #"+Time.frameCount+", total "+classToMonitor.Name+"="+numFound+" : ";

        Hashtable newState = new Hashtable();
        for (int i = 0; i < numFound; i++)
        {
            object o = allObjects[i];
            // Objects themselves are the keys, so a new instance is reported even when another
            // with the same name was removed.
            newState[o] = o.GetType().Name;
            if (priorMonitorClassCount != null && priorMonitorClassCount.ContainsKey(o))
            {
                // no new object
            }
            else
            {
                output += "Added "+classToMonitor.ToString()+"Name="+o.ToString()+", ";
            }
        }
        Debug.Log(output);
        priorMonitorClassCount = newState;
    }

    /// <summary>
    /// Logs per-type counts and sizes for either all objects (onlyComponents false) or the
    /// components of all GameObjects (true). It then logs each type's count change against the
    /// previous call in the same mode. Output goes to Debug.Log, and the new counts replace the
    /// stored ones.
    /// </summary>
    public static void DeltaCountObjectsByClass(bool onlyComponents)
    {
        bool die = !onlyComponents;
        float EXACT_BYTES = 1.0f / 1024.0f;

        Object[] allObjects;

        if (die)
        {
            allObjects = Resources.FindObjectsOfTypeAll(typeof(Object));
        }
        else
        {
            allObjects = Resources.FindObjectsOfTypeAll(typeof(GameObject));
        }
        int numTotalObjects = allObjects.Length;

        Hashtable typeNames_2_count = new Hashtable();
        Hashtable typeNames_2_sum = new Hashtable();

        // comps only
        int numComponents = 0;

        float totalMB = 0.0f;


        // per object usage
        if (die)
        {
            for (int i = 0; i < numTotalObjects; i++)
            {
                Object o = allObjects[i];

                float szMB = 0.0f;
                // Multiplying bytes by 1/1024 leaves KB in szMB; totalMB divides again to get MB.
                szMB = Profiler.GetRuntimeMemorySize(o);
                szMB *= EXACT_BYTES;

                // Types are grouped by short name, so same-named types from different namespaces
                // share one entry.
                if (typeNames_2_count.ContainsKey(o.GetType().Name))
                {
                    float count = (float)typeNames_2_count[o.GetType().Name];
                    count++;
                    typeNames_2_count[o.GetType().Name] = count;
                    count = (float)typeNames_2_sum[o.GetType().Name];
                    count += szMB;
                    typeNames_2_sum[o.GetType().Name] = count;
                }
                else
                {
                    typeNames_2_count[o.GetType().Name] = 1.0f;
                    typeNames_2_sum[o.GetType().Name] = szMB;
                }

                totalMB += szMB * EXACT_BYTES;
            }
        }
        else
        {
            for (int i = 0; i < numTotalObjects; i++)
            {
                GameObject go = (GameObject)allObjects[i];
                Component[] components = go.GetComponents<Component>();

                float szMB = 0.0f;
                foreach (Component comp in components)
                {
                    numComponents++;

                    szMB = Profiler.GetRuntimeMemorySize(comp);
                    szMB *= EXACT_BYTES;
                    if (typeNames_2_count.ContainsKey(comp.GetType().Name))
                    {
                        float count = (float)typeNames_2_count[comp.GetType().Name];
                        count++;
                        typeNames_2_count[comp.GetType().Name] = count;
                        count = (float)typeNames_2_sum[comp.GetType().Name];
                        count += szMB;
                        typeNames_2_sum[comp.GetType().Name] = count;
                    }
                    else
                    {
                        typeNames_2_count[comp.GetType().Name] = 1.0f;
                        typeNames_2_sum[comp.GetType().Name] = szMB;
                    }
                }
                totalMB += szMB * EXACT_BYTES;
            }
        }

        Hashtable sortedSums = typeNames_2_sum;
        string output = " Components=";
        Hashtable prior = priorClassCount;
        if (die)
        {
            output = " Objects=";
            prior = priorAllClassCount;
        }

        output = output + trim2(totalMB) + " : ";
        output = output + "Changes:";

        List<DictionaryEntry> myList = new List<DictionaryEntry>(sortedSums.Count);
        foreach (DictionaryEntry entry in sortedSums)
        {
            myList.Add(entry);
        }

        myList.Sort(delegate(DictionaryEntry x, DictionaryEntry y)
        {
            IComparable xcomp = x.Value as IComparable;
            if (xcomp != null)
            {
                return -xcomp.CompareTo(y.Value);
            }
            else
            {
                return 0;
            }
        });


        foreach (DictionaryEntry entry in myList)
        {
            string typeName = entry.Key.ToString();
            float num = (float)typeNames_2_count[entry.Key];
            float sum = (float)typeNames_2_sum[entry.Key];
            output = output + typeName + "#" + num;
            // Per-type sizes over 999 KB print in MB.
            if (sum > 999.0f)
            {
                output = output + "[" + trim2(sum * EXACT_BYTES) + "MB], ";
            }
            else
            {
                output = output + "[" + trim2(sum) + "KB], ";
            }

            // On the first call in a mode there is no prior table and no change is printed.
            // Otherwise a type absent before counts from 0. A rise from 10 to 12 Mesh objects
            // prints "Mesh+2(10->12), " and a drop from 5 to 2 prints "Mesh-3(5->2), ".
            float priorCount = num;
            if (prior != null)
            {
                priorCount = 0;
                if (prior.ContainsKey(entry.Key))
                    priorCount = (float)prior[entry.Key];
                string plus = "+";
                if (priorCount > num)
                {
                    plus = "";
                }
                if (priorCount != num)
                {
                    output = output + typeName + plus + (num - priorCount) + "(" + priorCount + "->" + num + "), ";
                }
            }
        }

        Debug.Log(output);

        if (die)
        {
            // Keeps these counts for the next comparison in this mode.
            priorAllClassCount = typeNames_2_count;
            numComponents = numTotalObjects;
        }
        else
        {
            priorClassCount = typeNames_2_count;
        }
    }

    /// <summary>
    /// Do a scan of game structure to help attribute objects to a category
    /// </summary>
    public void CategorizeMemoryObjects()
    {
        // Five passes run in order. Each later pass overwrites the categories of objects it
        // reaches, so the named-root passes at the end take precedence over the broad scans: an
        // object under "UIRoot(Clone)" ends as "UI" even though ResourcesAll reached it first.
        CheckInit();
        bool debugPrintOnSub = false;

        // Order matters; these will mark a key object in each category if used
        CategorizeSubtrees(Resources.FindObjectsOfTypeAll(typeof(Object)), "ResourcesAll", debugPrintOnSub);

        // FindObjectsOfType returns only active loaded scene objects, so these passes retag the
        // scene part of what ResourcesAll covered.
        CategorizeSubtrees(GameObject.FindObjectsOfType(typeof(Object)), "Scene-NonGameObject", false);
        CategorizeSubtrees(GameObject.FindObjectsOfType(typeof(GameObject)), "Scene-GameObject", false);


        CategorizeSubtree(SVEntitiesManager.Instance.gameObject, "Entities", debugPrintOnSub);
        // GameObject.Find returns null when no active object has that name, and
        // CategorizeRecursive then returns at once.
        CategorizeSubtree(GameObject.Find("PeepContainer"), "Peeps", debugPrintOnSub);
        CategorizeSubtree(GameObject.Find("UIRoot(Clone)"), "UI", debugPrintOnSub);
    }

    #endregion


    #region COMMON TO OTHER GAMES UTILS

    protected static string PathOnly(string name)
    {
        // Text before the last '/', so "a/b/c" gives "a/b". With no slash, or only a leading one,
        // the name is returned unchanged.
        int ld = name.LastIndexOf('/');
        if (ld > 0)
        {
            return name.Substring(0, ld);
        }

        return name;
    }

    private void HandleonAllocation(DetailedMemoryStats.AssetStat obj)
    {
    }

    public bool ToggleTrackAllocationToConsole()
    {
        // Any subscriber counts: if another handler is attached, this only removes
        // HandleonAllocation and returns false. Returns true after subscribing.
        if (onAllocation != null)
        {
            onAllocation -= HandleonAllocation;
            return false;
        }

        onAllocation += HandleonAllocation;
        return true;
    }

    public static DetailedMemoryStats Instance
    {
        // Resolved through SVSingleton<DetailedMemoryStats>.Get() on every access.
        get { return SVSingleton<DetailedMemoryStats>.Get(); }
    }

    #endregion
}
