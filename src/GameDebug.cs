/*
 * Collects runtime performance stats into a hashtable keyed by metric name, and measures how much
 * each named scene object or component adds to one metric by switching it off and comparing
 * averaged samples. Awake and OnDestroy attach and detach OnGameDidLoad, Start records the bundle
 * version and launch time, and OnGameDidLoad derives the load time from it. RunPerfBreakdown is a
 * coroutine that calls DisableObject or DisableComponents, which record what they switched off in
 * static dictionaries under the given name, then EnableObject or EnableComponents, which look up
 * that same name, restore those objects and remove the entry. The load-time fields and both
 * dictionaries are static, so every GameDebug instance shares them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Wellezo.ATF;
using Wellezo.Core;
using Wellezo.Core.UnityUtil;

    public class GameDebug : MonoBehaviour
    {
        // Stats related member variables
        private Wellezo.ATF.UnityFrameStatsBuffer mFrameInfo;

        public GameDebug()
        {
        }

        /// <summary>
        /// Pairs a boxed metric value with its unit label; the value may be a float, an int or a
        /// string, so readers must check its runtime type before converting it.
        /// </summary>
        private struct StatsEntry
        {
            public object amount;
            public string units;

            public StatsEntry(object a, string u)
            {
                amount = a;
                units = u;
            }
        }

        private string bundleID = string.Empty;
        private bool IsString(object value)
        {
            return value is string;
        }

        private void Awake()
        {
            // Subscribing here and unsubscribing in OnDestroy keeps the static event from calling
            // back into a destroyed component.
            SVEngineNotifications.GameDidLoad += OnGameDidLoad;
        }

        private void OnDestroy()
        {
            SVEngineNotifications.GameDidLoad -= OnGameDidLoad;
        }

        // Use this for initialization
        void Start()
        {
            bundleID = SVPlugin.GetBundleVersion();

            // Because the field is static, only the first Start to run sets it, and later
            // instances keep the first launch time in seconds since startup.
            if (appLaunchTime == 0)
            {
                appLaunchTime = Time.realtimeSinceStartup;
            }
        }

        //app load time
        private static double appLoadTime = 0;
        private static double appLaunchTime = 0;
        //for measuring app load-time after app resume
        public static System.DateTime oReloadTimeStamp = System.DateTime.MinValue;

        /// <summary>
        /// Searches each loaded assembly in AppDomain order and returns the first match, or null if
        /// none has it; Assembly.GetType needs the namespace-qualified name.
        /// </summary>
        public static System.Type FindTypeInLoadedAssemblies (string typeName)
        {
            System.Type type = null;
            foreach (Assembly assembly in System.AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(typeName);
                if (type != null)
                {
                    break;
                }
            }

            return type;
        }

        /// <summary>
        /// Keys are the names given to the disable methods; Dictionary.Add throws if the same name
        /// is disabled twice without the matching enable in between.
        /// </summary>
        private static Dictionary<string, List<GameObject>> gameObjectHash = new Dictionary<string, List<GameObject>>();
        private static Dictionary<string, List<object>> componentHash = new Dictionary<string, List<object>>();
        
        /// <summary>
        /// Reactivates every object recorded under the name and drops the entry; does nothing if
        /// nothing was recorded.
        /// </summary>
        private void EnableObject(string name)
        {
            List<GameObject> list;
            gameObjectHash.TryGetValue(name, out list);

            if (list != null) 
            {
                foreach (GameObject go in list) 
                {
                    go.SetActive(true);
                }
                gameObjectHash.Remove(name);
            }
        }
        
        private void DisableObject(string name)
        {
            GameObject go;
            List<GameObject> disabledObjects = new List<GameObject>();
            // GameObject.Find returns only active objects, so deactivating each match lets the
            // next search find the next object with the same name, and the loop ends once none is
            // left active.
            while ((go = GameObject.Find(name)))
            {
                if (go != null)
                {
                    disabledObjects.Add(go);
                    go.SetActive(false);
                }
            }
            
            // if we didn't find the exact name, look for partial string
            if( disabledObjects.Count == 0 )
            {
                // Falls back to a substring match only when no object had the exact name.
                disabledObjects.AddRange(FindGameObjectsContaining(name));
                foreach (GameObject item in disabledObjects)
                {
                    item.SetActive(false);
                }
            }

            // we use a list because unity seems to disable objects with the same name
            if (disabledObjects.Count > 0)
            {
                // Only records a name when something was actually switched off, so EnableObject
                // has nothing to restore otherwise.
                gameObjectHash.Add(name, disabledObjects);
            }
        }

        /// <summary>
        /// Returns true if the field was set on at least one object named exactly name; a value
        /// that fails to convert, such as "abc" for an int field, is logged and skipped, while "3"
        /// becomes the int 3.
        /// </summary>
        private bool SetValue(string name, string componentName, string propName, string value)
        {
            // Type.GetType without an assembly-qualified name searches only the calling assembly
            // and mscorlib, unlike FindTypeInLoadedAssemblies.
            System.Type type = System.Type.GetType(componentName);
            if (type == null)
            {
                return false;
            }

            FieldInfo info = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(f => f.Name == propName);
            if (info == null)
            {
                return false;
            }

            bool success = false;
            List<GameObject> gameObjects = FindObjectsOfType(typeof(GameObject)).Where(go => go.name == name).Select(go => (GameObject)go).ToList();
            if (gameObjects != null)
            {
                foreach (GameObject go in gameObjects)
                {
                    MonoBehaviour component = go.GetComponent(type) as MonoBehaviour;
                    if (component != null)
                    {
                        try
                        {
                            info.SetValue(component, System.Convert.ChangeType(value, info.FieldType));
                            success = true;
                        }
                        catch (System.Exception ex)
                        {
                            Debug.LogError(ex.ToString());
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// For each name, averages five samples taken one second apart, switches the target off,
        /// waits five seconds, averages five more, switches it back and waits again, so each name
        /// takes about twenty seconds; metricName must be a GetStatsValues key whose amount is an
        /// int or float.
        /// </summary>
        private IEnumerator RunPerfBreakdown(string metricName, string[] objectNames, OutputCall output, string componentName = "", bool bJSON = false)
        {            
            SVGameManager.GetBlobSavePauseHandle();
            Application.targetFrameRate = 60;
            float delaySeconds = 5.0f;
            string result = string.Empty;
            Dictionary<string,string> oResult = new Dictionary<string,string>();
            Dictionary<string, string> oUnits = new Dictionary<string, string>();
            float total = 0f;
            float accum = 0f;

            string sUnits = string.Empty;
            foreach (string objectName in objectNames)
            {              
                // read metric values
                float baseValue = 0f;
                for (int i = 0; i < 5; i++)
                {
                    // A boxed int cannot be unboxed straight to float, so int amounts go through
                    // Convert.ToSingle and the rest are cast directly; the stats are rebuilt on
                    // every read.
                    baseValue += (((GameDebug.StatsEntry)(GetStatsValues()[metricName])).amount.GetType() == typeof(int)) ?
                        System.Convert.ToSingle(((GameDebug.StatsEntry)(GetStatsValues()[metricName])).amount) :
                        (float)((GameDebug.StatsEntry)(GetStatsValues()[metricName])).amount;
                    yield return new WaitForSeconds( delaySeconds / 5.0f );
                }
                baseValue /= 5f;

                // remove object
                if (string.IsNullOrEmpty(componentName)) 
                {
                    DisableObject(objectName);
                } 
                else 
                {
                    DisableComponents(objectName, componentName);
                }
                yield return new WaitForSeconds(delaySeconds);

                // read metric values again
                float variedValue = 0f;
                for (int i = 0; i < 5; i++)
                {
                    variedValue += (((GameDebug.StatsEntry)(GetStatsValues()[metricName])).amount.GetType() == typeof(int)) ?
                    System.Convert.ToSingle(((GameDebug.StatsEntry)(GetStatsValues()[metricName])).amount) :
                    (float)((GameDebug.StatsEntry)(GetStatsValues()[metricName])).amount;
                    yield return new WaitForSeconds(delaySeconds / 5.0f );
                }
                variedValue /= 5f;

                // add object back in
                if (string.IsNullOrEmpty(componentName)) 
                {
                    EnableObject(objectName);
                } 
                else 
                {
                    EnableComponents(objectName, componentName);
                }
                yield return new WaitForSeconds(delaySeconds);


                // calculate difference
                if (metricName == "Fps")
                {
                    // Turns frames per second into milliseconds per frame so that a drop in cost
                    // reads as a positive difference; for example 50 fps becomes 20 ms, and zero
                    // is kept at zero to avoid dividing by it.
                    baseValue = (baseValue > 0f) ? (1000f / baseValue) : 0f;
                    variedValue = (variedValue > 0f) ? (1000f / variedValue) : 0f;
                }
                
                // Total is taken from the first non-zero baseline, normally that of the first
                // name.
                if (total == 0)
                {
                    total = baseValue;
                }
                // Positive when the metric fell with the target off; a baseline of 20 and a varied
                // value of 15 give 5.
                float difference = (baseValue - variedValue);
                accum += difference;
                result += string.Format("perfBreakdown: {0},{1}\n", objectName, difference);
                
                // Add throws if objectNames holds the same name twice.
                oResult.Add(objectName, "" + difference);
                
                if (sUnits == string.Empty)
                {
                    // Units are read once from the metric and reused for every row.
                    sUnits = ((GameDebug.StatsEntry)(GetStatsValues()[metricName])).units;
                }
                oUnits.Add(objectName, sUnits);

            }

            // Whatever the listed targets do not explain; a total of 20 with differences of 5 and
            // 3 leaves 12 for Other.
            float remainder = total - accum;
            result += string.Format("perfBreakdown: {0},{1}\n", "Other", remainder);
            oResult.Add("Other", "" + remainder);
            oUnits.Add("Other", sUnits);

            if (bJSON)
            {
                // JSON form maps each name to its difference under "values" and to its unit under
                // "metric_unit".
                output("{\"values\":" + Json.Serialize(oResult) + ",\"metric_unit\":" + Json.Serialize(oUnits) + "}\n");
            }
            else 
            {
                output(result);
            }

        }

        /// <summary>
        /// Case-sensitive substring match over the active GameObjects that FindObjectsOfType
        /// returns.
        /// </summary>
        private List<GameObject> FindGameObjectsContaining(string substring)
        {
            List<GameObject> found = new List<GameObject>();
            GameObject[] objects = FindObjectsOfType(typeof(GameObject)) as GameObject[];
            foreach ( GameObject obj in objects )
            {
                if( obj.name.Contains( substring ) )
                {
                    found.Add(obj);
                }
            }
            return found;            
        }

        private void DisableComponents(string name, string component)
        {          
            // The type must resolve from its full name, otherwise nothing is disabled or recorded.
            System.Type type = FindTypeInLoadedAssemblies(component);
            if (type == null)
            {
                return;
            }

            List<object> disabledComponents = new List<object>();
            List<GameObject> gameObjects = FindGameObjectsContaining(name);
            foreach(GameObject go in gameObjects)
            {
                // Includes components on child objects, and only MonoBehaviours among them are
                // switched off and recorded.
                Component[] components = go.GetComponentsInChildren(type) as Component[];
                if (components != null)
                {
                    foreach (Component cp in components)
                    {
                        MonoBehaviour c = cp as MonoBehaviour;
                        if (c != null)
                        {
                            c.enabled = false;
                            disabledComponents.Add(cp);
                        }
                    }
                }
            }
           
            if (disabledComponents.Count > 0)
            {
                componentHash.Add(name, disabledComponents);
            }
        }

        private void EnableComponents(string name, string component)
        {
            // The component name only has to resolve here; the components restored are the ones
            // recorded under name, and if the type fails to resolve the entry is left in place.
            System.Type type = FindTypeInLoadedAssemblies(component);
            if (type == null)
            {
                return;
            }

            List<object> components;
            componentHash.TryGetValue(name, out components);

            if (components != null)
            {
                foreach (object go in components)
                {
                    MonoBehaviour component2 = go as MonoBehaviour;
                    if (component2 != null)
                    {
                        component2.enabled = true;
                    }
                }
                componentHash.Remove(name);
            }
        }

        /// <summary>
        /// Builds a new hashtable on each call; memory bytes are divided by 1024 * 1024, so
        /// 52428800 bytes reads as 50, and the launch and load times are stored as three-decimal
        /// strings rather than numbers.
        /// </summary>
        public System.Collections.Hashtable GetStatsValues()
        {
            uint memUsage = 0;
            System.Collections.Hashtable hash = new System.Collections.Hashtable();

            uint memoryProportionalBytes = SVPlugin.GetMemoryProportionalBytes();
            
            memUsage = SVPlugin.GetMemoryResidentBytes();
                       
            FrameRateLabel fps = FrameRateLabel.Instance;
            float FPS = 0;
            // Fps stays 0 when no FrameRateLabel instance exists.
            if (fps != null) FPS = fps.fps;
            
            hash.Add("frametimeMin", new StatsEntry(mFrameInfo.frametimeMin, "seconds"));
            hash.Add("frametimeMax", new StatsEntry(mFrameInfo.frametimeMax, "seconds"));
            hash.Add("frametimeAvg", new StatsEntry(mFrameInfo.frametimeAvg, "seconds"));
            hash.Add("drawcallCount", new StatsEntry(mFrameInfo.drawCallCount, "calls"));
            hash.Add("batchedDrawcallCount", new StatsEntry(mFrameInfo.batchedDrawCallCount, "calls"));
            hash.Add("drawcallTime", new StatsEntry(mFrameInfo.drawCallTime, "seconds"));
            hash.Add("triCount", new StatsEntry(mFrameInfo.triCount, "triangles"));
            hash.Add("vertCount", new StatsEntry(mFrameInfo.vertCount, "vertices"));
            hash.Add("bundleID", new StatsEntry(bundleID, "appid"));
            hash.Add("Fps", new StatsEntry(FPS, "frames per second"));
            hash.Add("appLaunchTime", new StatsEntry((appLaunchTime).ToString("F3"), "seconds"));
            hash.Add("appLoadTime", new StatsEntry((appLoadTime).ToString("F3"), "seconds"));
            hash.Add("memoryused", new StatsEntry((float)memUsage / (1024 * 1024), "mb"));

            hash.Add("memoryusedPSS", new StatsEntry((float)memoryProportionalBytes / (1024 * 1024), "mb"));

            return hash;
        }
        
        void OnGameDidLoad()
        {
            // After a resume with a timestamp set, load time is launch time plus wall-clock
            // seconds since that timestamp; for example 2.5 + 4.0 gives 6.5.
            if (oReloadTimeStamp != System.DateTime.MinValue)
            {
                System.TimeSpan diffDate = System.DateTime.Now.Subtract(oReloadTimeStamp);
                appLoadTime = appLaunchTime + diffDate.TotalSeconds;
            }
            else if (appLoadTime == 0)
            {
                appLoadTime = Time.realtimeSinceStartup;
            }
        }
    }
