using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Contains every active batched particle system in the game. Responsible for creating the actual 
/// batched particle systems; emitters add themselves to the manager, which finds which of the batched particle systems
/// that emitter should be added to.
/// </summary>
public class ParticleBatchManager : MonoBehaviour
{
    public Shader particleShader;

    /// <summary>
    /// ParticleBatch's static buffer takes its length from this when that class initialises, so
    /// raising it later does not grow that buffer.
    /// </summary>
    public static int MAX_PARTICLES = 520; 

    private Dictionary<string, GameObject> mInstantiatedGameObjects = new Dictionary<string, GameObject>();   //This is the permanence of these instantiated systems that we're deleting on Clear()
    private Dictionary<string, ParticleBatch> mParticleBatches = new Dictionary<string, ParticleBatch>();

    public static ParticleBatchManager Instance
    {
        get
        {
            return SVSingleton<ParticleBatchManager>.Get();
        }
    }

    private void Clear()
    {
        if (mInstantiatedGameObjects.Count <= 0)
        {
            return;
        }

        foreach (KeyValuePair<string, GameObject> kvp in mInstantiatedGameObjects)
        {
            if (kvp.Value != null)
            {
                Object.Destroy(kvp.Value);
            }
        }

        foreach (KeyValuePair<string, ParticleBatch> kvp in mParticleBatches)
        {
            kvp.Value.Destroy();
        }

        mParticleBatches.Clear();
        mInstantiatedGameObjects.Clear();
    }
    /// <summary>
    /// Add a single instance of a given particle system.
    /// Note: this function assumes it is being called for only one instance of the particle system per frame (but 
    /// it will get called once for each instance of this particle system)
    /// </summary>
    /// <param name="system"></param>
    public ParticleBatch AddParticleSystem(ParticleBatchComponent batchComponent, ParticleSystem system)
    {
        ParticleBatch batch = null;
        if (system == null)
        {
            Debug.LogError("ParticleBatchManager: null system on " + (batchComponent == null ? "null" : batchComponent.name));
        }
        else if (batchComponent == null)
        {
            Debug.LogError("ParticleBatchManager: null batchComponent on " + (system == null ? "null" : system.name));
        }
        else
        {
            // Determine if there's actually a batched system for this system that can take this instance
            //  determine this by building a 'key' off of the particle system's name, the material's name and the animation prefab's name.
            //  we only batch systems with same material and name. This does mean that this method is called a lot, each time an emitter is enabled

            Material systemMaterial = system.GetComponent<Renderer>().sharedMaterial;
            // Material precedence: the renderer's material, then the icon atlas material, then the
            // component's own material if it differs from the renderer's. The last one that
            // applies wins.
            if (!string.IsNullOrEmpty(batchComponent.iconName))
            {
                systemMaterial = ParticleSystemInitializer.GetIconMaterial(batchComponent.iconName);
            }
            if(batchComponent.material != null && batchComponent.material != system.GetComponent<Renderer>().sharedMaterial)
            {
                systemMaterial = batchComponent.material;
            }

            // Example: system "Sparkle", material "Fx", no animation prefab gives "Sparkle_Fx_".
            string key = GetBatchName(system, batchComponent, systemMaterial);

            // If there's an existing particle batch with this key, return that.  Otherwise, we need to make a new particle batch.
            if (!mInstantiatedGameObjects.ContainsKey(key))
            {
                // The first component with a new key clones its own system GameObject as the
                // shared emitter, so the batch inherits that system's settings.
                GameObject so = GameObject.Instantiate(system.gameObject) as GameObject;

                ParticleSystem newSystem = so.GetComponent<ParticleSystem>();
                if (systemMaterial != null)
                {
                    newSystem.GetComponent<Renderer>().sharedMaterial = systemMaterial;
                }

                // We need to set the max particles higher so our batched system can have several 
                //  instances of the system.
                newSystem.maxParticles = MAX_PARTICLES;

                mInstantiatedGameObjects.Add(key, so);
                // Naming the system after the key makes each shared emitter identifiable by key.
                newSystem.name = key;

                batch = new ParticleBatch(key);

                newSystem.loop = true;
                //Force world space to make calculations of the position + speed easier
                newSystem.simulationSpace = ParticleSystemSimulationSpace.World;
                batch.Initialize(newSystem, batchComponent);
                // Only the component that creates the batch gets Initialize. Others receive the
                // batch through the return value in OnEnable or RefreshBatch.
                batchComponent.Initialize(batch);
                mParticleBatches.Add(key, batch);
            }
            else
            {
                batch = mParticleBatches[key];
            }
        }

        if (batchComponent != null && !string.IsNullOrEmpty(batchComponent.iconName))
        {
            // Applies the icon's uv colour and material to the component. That can call
            // RefreshBatch and re-enter this method, but the second pass finds the material
            // unchanged and stops.
            ParticleSystemInitializer.SetParticleFromIcon(batchComponent.iconName, batchComponent.gameObject);
        }

        return batch;
    }

    private string GetBatchName(ParticleSystem sys, ParticleBatchComponent comp, Material mat)
    {
        // A null material gives an empty key segment.
        string matName = mat != null ? mat.name : string.Empty;
        string animationName = string.Empty;
        if (comp != null && comp.animationPrefab != null)
        {
            animationName = comp.animationPrefab.name;
        }
        return sys.name + "_" + matName + "_" + animationName;
    }

    public void RemoveParticleSystem(ParticleBatchComponent batchComponent, ParticleSystem system)
    {
        ParticleBatch batch = batchComponent.parentBatch;
        // NB Null testing batch here doesn't work - lifetimes of various emitters and systems messes things up
        if (batch != null)
        {
            batch.RemoveInstance(batchComponent.gameObject);
        }
    }

    private void OnEnable()
    {
        StartCoroutine(UpdateCoroutine());
    }

    private IEnumerator UpdateCoroutine()
    {
        while (true)
        {
            UpdateParticleBatches();
            yield return null;
        }
    }
    private void UpdateParticleBatches()
    {
        foreach (var kvp in mParticleBatches)
        {
            var value = kvp.Value;

            // Removals run before emission, so a removed instance's particles are killed before
            // new bursts are added.
            value.UpdateRemovedBatchedComponents();
            value.UpdateBatch();
        }
    }
}
