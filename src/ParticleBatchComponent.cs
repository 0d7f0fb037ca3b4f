/*
 * Marks a GameObject as one instance of a batched particle effect and holds its per-instance
 * settings: colour, material, burst size, animation prefab and icon. On its first enable it asks
 * ParticleBatchManager for the matching batch, then joins that batch on every enable and leaves it
 * on disable or destroy; isBatched keeps joins and leaves paired. SetMaterial and RefreshBatch
 * leave the current batch and resolve a new one, because the manager builds the batch key partly
 * from the material.
 */
using UnityEngine;

public class ParticleBatchComponent : MonoBehaviour
{
    private const uint ID_LIMIT = 4294967295; //uint.Max
    public static uint componentCount = 1; // if any component has a componentCount of 0 it breaks.
    public uint Id { get; private set; }
    public ParticleSystem system;
    private bool initialized;

    public ParticleBatch parentBatch;
    private bool isBatched;
    public int burstCount = 1;
    public Color color;
    public bool useColor;
    public Material material;
    public GameObject animationPrefab;
    public string iconName;
    private void Awake()
    {
        // Id is taken from a static counter that starts at 1. It is later written into the
        // randomSeed of this component's particles.
        Id = componentCount++;
        if (componentCount >= ID_LIMIT)
        {
            componentCount = 0;
        }

        // SetParticleFromIcon writes the icon's atlas rectangle into color, so the per-instance
        // colour must be used.
        if (!string.IsNullOrEmpty(iconName))
        {
            useColor = true;
        }
    }

    public void SetMaterial(Material mat)
    {
        material = mat;
        RefreshBatch();
    }


    public void Initialize(ParticleBatch batchToJoin)
    {
        parentBatch = batchToJoin;
        if (burstCount == 0)
        {
            Debug.LogError("Emitter has invalid emission parameters; will not emit. Is this intended?");
        }
    }

    private void OnEnable()
    {
        if (!initialized)
        {
            if (ParticleBatchManager.Instance == null)
            {
                Debug.LogError("null ParticleBatchManager.Instance");
            }
            else
            {
                // Get the parent batch and register yourself with it
                initialized = true;
                parentBatch = ParticleBatchManager.Instance.AddParticleSystem(this, system);
            }
        }
        AddToBatch();
    }

    private void OnDisable()
    {
        RemoveFromBatch();
    }

    private void OnDestroy()
    {
        RemoveFromBatch();
    }

    public void RefreshBatch()
    {
        RemoveFromBatch();
        // The manager returns the existing batch when the key is unchanged, or creates a new one
        // for a new material.
        parentBatch = ParticleBatchManager.Instance.AddParticleSystem(this, system);
        AddToBatch();
    }

    public void AddToBatch()
    {
        if (!isBatched)
        {
            if (parentBatch == null)
            {
                Debug.LogError("ParticleBatchComponent: null parentBatch on " + name);
                return;
            }
            parentBatch.BatchInstance(gameObject);
            isBatched = true;
        }
    }

    public void RemoveFromBatch()
    {
        if (isBatched)
        {
            parentBatch.RemoveInstance(gameObject);
            isBatched = false;
        }
    }
}
