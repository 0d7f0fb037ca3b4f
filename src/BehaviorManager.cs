/*
 * Keeps a scene-wide registry of Behavior components, keyed by the name of the GameObject each one
 * sits on. At Awake it collects them from the configured data objects and their children. Callers
 * use the static Instance to look a behavior up by that name and run it against a target object,
 * or they run a Behavior they already hold. A null or empty name, an unknown name or a null
 * behavior runs nothing.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
public abstract class Behavior : MonoBehaviour
{
    /// <summary>
    /// Name is the GameObject's name, so all Behavior components on one GameObject share a name.
    /// </summary>
    public string Name
    { get { return gameObject.name; } }

    public abstract void Run(GameObject target);
}

public class BehaviorManager : MonoBehaviour
{
    public Material peepFadeMaterial;
    [SerializeField]
    protected List<GameObject> _behaviorDataObjects = new List<GameObject>();

    private Dictionary<string, Behavior> _behaviorMap = new Dictionary<string, Behavior>();

    public static BehaviorManager Instance
    {
        get;
        private set;
    }

    private void Awake()
    {
        // Each manager that wakes overwrites Instance, with no duplicate check, so the last one to
        // wake is the one the static calls use.
        Instance = this;

        foreach ( GameObject obj in _behaviorDataObjects)
        {
            if (obj == null)
            {
                Debug.LogError("bad object in behaviordataobjects: " + obj + ", count " + _behaviorDataObjects.Count);
                continue;
            }

            Behavior[] objBehaviors = obj.GetComponents<Behavior>();
            for (int i = 0; i < objBehaviors.Length; i++)
            {
                 AddBehavior(objBehaviors[i]);
            }

            List<Behavior> objChildBehaviors = new List<Behavior>();
            SVGameObjectUtil.GetComponentsInChildren<Behavior>(obj.transform, ref objChildBehaviors);
            for (int i = 0; i < objChildBehaviors.Count; i++)
            {
                AddBehavior(objChildBehaviors[i]);
            }
        }
    }


    /// <summary>
    /// Because the key is the GameObject name, a second Behavior on the same object, or on another
    /// object with the same name, is rejected with an error and the first one registered stays.
    /// </summary>
    private void AddBehavior(Behavior behavior)
    {
        string behaviorName = behavior.gameObject.name;
        if (_behaviorMap.ContainsKey(behaviorName))
        {
            Debug.LogError("BehaviorManager: Duplicate Behavior Name (must be unique): " + behaviorName);
            return;
        }
        _behaviorMap[behaviorName] = behavior;
    }


    public Behavior GetBehavior(string name)
    {
        Behavior resultBehavior = null;
        if (!_behaviorMap.TryGetValue(name, out resultBehavior))
        {
                Debug.LogError("BehaviorManager.GetBehavior could not find behavior=" + name);

        }
        return resultBehavior;
    }

    //Run a behavior on given object. Any additional data for a behavior must be populated  from the given target.
    public static void RunBehavior(string name, GameObject target)
    {
        if (!string.IsNullOrEmpty(name))
        {
            Behavior b = Instance.GetBehavior(name);
            if (b != null)
            {
                b.Run(target);
            }
        }

    }

    public static void RunBehavior(Behavior b, GameObject target)
    {
        if (b != null)
        {
            b.Run(target);
        }

    }
}
