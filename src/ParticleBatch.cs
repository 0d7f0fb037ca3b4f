/*
 * Renders many copies of one particle effect through a single shared ParticleSystem, emitting
 * particles at each registered instance's transform instead of running a system per instance. The
 * lists instances, instanceTransforms and instanceTimers are parallel and indexed together. Each
 * frame the manager calls UpdateRemovedBatchedComponents and then UpdateBatch. The first call
 * kills the particles of removed instances. The second emits bursts for instances whose timer is
 * due and, when an animation prefab is attached, moves all live particles by that object's change
 * since the last frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleBatch
{
    /// <summary>
    /// Tolerance in seconds applied on both sides of the emit timer; see the worked example in
    /// UpdateBurstEmitters.
    /// </summary>
    private const float DURATION_FUDGE = 0.1f;
    private const float TIMER_UNSET = -1000f;

    private ParticleSystem batchedParticleSystem;
    public ParticleSystem BatchedParticleSystem
    {
        get
        {
            return batchedParticleSystem;
        }
    }

    private Transform cachedSystemTransform;

    private List<ParticleBatchComponent> instances = new List<ParticleBatchComponent>();
    private List<Transform> instanceTransforms = new List<Transform>();
    private List<float> instanceTimers = new List<float>();
    /// <summary>
    /// Scratch buffer of instance indices that are due this frame. It gains one slot per
    /// BatchInstance call, so it is at least as long as instances, and only the first
    /// numInstancesToEmitThisFrame entries are meaningful.
    /// </summary>
    private List<int> instanceIndicesToEmit = new List<int>();

    private int numInstancesToEmitThisFrame;
    private int burstCount;

    public string name;
    /// <summary>
    /// Ids of components removed since the last update. Their particles are found by randomSeed,
    /// which UpdateBurstEmitters sets to the emitting component's Id.
    /// </summary>
    private List<uint> _particleIdsToRemove = new List<uint>(ParticleBatchManager.MAX_PARTICLES);
    /// <summary>
    /// Static, so every batch shares one read/write buffer sized to MAX_PARTICLES, which is the
    /// same maxParticles value the manager gives each batched system.
    /// </summary>
    private static ParticleSystem.Particle[] _particles = new ParticleSystem.Particle[ParticleBatchManager.MAX_PARTICLES];
    private bool _reemitAll = false;
    /// <summary>
    /// Created from the first instance that has an animation prefab; prefabs on later instances are
    /// not instantiated.
    /// </summary>
    private SharedAnimationObject _animObject;

    public ParticleBatch(string name)
    {
        this.name = name;
    }

    /// <summary>
    /// Initialize a batch with system properties
    /// </summary>
    /// <param name="system"></param>
    /// <param name="batchComponent"></param>
    public void Initialize(ParticleSystem system, ParticleBatchComponent batchComponent)
    {
        // Destroys any previously held system before taking the new one.
        ClearBatch();

        batchedParticleSystem = system;
        // With emission off, the system produces particles only through the explicit Emit calls in
        // UpdateBurstEmitters.
        Unity52to53.ParticleSystem.SetEmissionEnabled(batchedParticleSystem,false);
        cachedSystemTransform = batchedParticleSystem.transform;
        
		//delete all the children
        for (int i = 0; i < cachedSystemTransform.childCount; ++i)
        {
            // Object.Destroy is deferred to the end of the frame, so childCount does not shrink
            // while this loop runs.
            Object.Destroy(cachedSystemTransform.GetChild(i).gameObject);
        }

        if (batchComponent == null)
        {
			Debug.LogError("Tried to create a particle batch from a system that doesn't have a ParticleBatchComponent");
            return;
        }

        // Number of identical particles emitted per instance each time its timer comes due.
        burstCount = batchComponent.burstCount;
    }

    public void Destroy()
    {
        ClearBatch();
    }


    public void BatchInstance(GameObject childInstance, ParticleBatchComponent batchComponent = null)
    {
        if (childInstance == null)
        {
            Debug.LogError("Added a null child instance to be batched!");
            return;
        }

        //get the emitter component if not provided
        if (batchComponent == null)
        {
            batchComponent = childInstance.GetComponent<ParticleBatchComponent>();
        }

        if (batchComponent == null)
        {
            Debug.LogError("Tried to add an instance to the particle batch without a batch component");
            return;
        }

        instanceTransforms.Add(childInstance.transform);
        instances.Add(batchComponent);
        // Starting the timer at the current time makes the new instance due on the next update.
        instanceTimers.Add(Time.time);  //set timer to now

        // Placeholder value; the slot is overwritten before it is read.
        instanceIndicesToEmit.Add(-1);

        if (batchComponent.animationPrefab != null && _animObject == null)
        {
            GameObject obj = Object.Instantiate(batchComponent.animationPrefab) as GameObject;
            _animObject = new SharedAnimationObject(obj);

            // Parented at the batched system's origin; SharedAnimationObject reads the local
            // transform changes from this point.
            obj.transform.parent = batchedParticleSystem.transform;
            obj.transform.localPosition = Vector3.zero;
        }
    }

    public void RemoveInstance(GameObject childInstance)
    {
        if (childInstance == null)
        {
            Debug.LogError("Remove NULL ");
            return;
        }

        for (int i = 0; i < instances.Count; i++)
        {
            var bac = instances[i];
            if (bac.gameObject == childInstance)
            {
                instances.RemoveAt(i);
                instanceTransforms.RemoveAt(i);
                instanceTimers.RemoveAt(i);
                // Only the first matching entry is removed. Its Id is queued so that its live
                // particles are ended on the next UpdateRemovedBatchedComponents call.
                _particleIdsToRemove.Add(bac.Id);
                return;
            }
        }
        Debug.LogError("NOt founded " + childInstance.name);
    }

    public bool ContainsInstance(Transform childInstance)
    {
        for (int i = 0; i < instances.Count; i++)
        {
            if (instanceTransforms[i] == childInstance)
            {
                return true;
            }
        }

        return false;
    }

    public void ClearBatch()
    {
		instances.Clear();
		instanceTransforms.Clear();
		instanceTimers.Clear();
        
        if (batchedParticleSystem != null)
        {
            Object.Destroy(batchedParticleSystem.gameObject);
            batchedParticleSystem = null;
        }
    }

    public void UpdateBatch()
    {
        UpdateBurstEmitters();
    }

    public void UpdateRemovedBatchedComponents()
    {
        if (_particleIdsToRemove.Count > 0)
        {
            // pc is the number of live particles copied into the shared buffer.
            var pc = batchedParticleSystem.GetParticles(_particles);
            for (int i = 0; i < pc; i++)
            {
                if (_particleIdsToRemove.Contains(_particles[i].randomSeed))
                {
                    // Zero remaining lifetime ends the particle once the array is written back.
                    _particles[i].lifetime = 0;
                }
            }
            batchedParticleSystem.SetParticles(_particles, pc);
            _particleIdsToRemove.Clear();
        }
    }

    private void UpdateBurstEmitters()
    {
        if (this == null || batchedParticleSystem == null)
        {
            return;
        }

        if (_reemitAll)
        {
            batchedParticleSystem.Stop();
            batchedParticleSystem.Play();
        }

        int instanceCount = instances.Count;
        numInstancesToEmitThisFrame = 0;

        // for each instance, check if the timer has run up and we need to emit at that instance
        float curTimePlusFudge = Time.time + DURATION_FUDGE;
        float curTimeMinusFudge = Time.time - DURATION_FUDGE;
        for (int i = 0; i < instanceCount; ++i)
        {
            // Example: with a duration of 2 and Time.time of 5.0, a timer of 5.05 is due because
            // 5.1 ≥ 5.05. The timer is then set to 4.9 + 2 = 6.9, so the instance is due again
            // from about 6.8 s.
            if (curTimePlusFudge >= instanceTimers[i])
            {
                instanceIndicesToEmit[numInstancesToEmitThisFrame] = i;
                instanceTimers[i] = curTimeMinusFudge + batchedParticleSystem.duration;
                numInstancesToEmitThisFrame++;
            }
        }

        _reemitAll = false;
        
        if (numInstancesToEmitThisFrame > 0)
        {
            // One particle template is filled from the system's start settings and then adjusted
            // per instance before each Emit.
            ParticleSystem.Particle particle = new ParticleSystem.Particle();
            Unity52to53.ParticleSystem.Particle.SetStartSize(ref particle, batchedParticleSystem.startSize);
            particle.lifetime = particle.startLifetime = batchedParticleSystem.startLifetime;
            Unity52to53.ParticleSystem.Particle.SetStartColor(ref particle, batchedParticleSystem.startColor);
            particle.rotation = batchedParticleSystem.startRotation;

            ParticleBatchComponent instanceEmitter = null;
            Transform iTransform = null;

            for (int i = 0; i < numInstancesToEmitThisFrame; ++i)
            {
                int curInstanceIndex = instanceIndicesToEmit[i];
                if (curInstanceIndex >= instances.Count)
                {
                    continue;
                }

                instanceEmitter = instances[curInstanceIndex];
                iTransform = instanceTransforms[curInstanceIndex];


                if (iTransform == null)
                {
                    Debug.LogError("ParticleBatch null instanceTransform in emission");
                    instances.RemoveAt(curInstanceIndex);
                    instanceTransforms.RemoveAt(curInstanceIndex);
                    instanceTimers.RemoveAt(curInstanceIndex);
                    continue;
                }

                // The system transform is moved onto the instance, and the particle position is
                // read back from it. The manager forces world simulation space, so this position
                // is used as given.
                cachedSystemTransform.localPosition = iTransform.position;
                cachedSystemTransform.localRotation = iTransform.localRotation;
                cachedSystemTransform.localScale = iTransform.localScale;

                particle.position = cachedSystemTransform.localPosition;

                // randomSeed carries the component Id so that UpdateRemovedBatchedComponents can
                // find this instance's particles later.
                particle.randomSeed = instanceEmitter.Id;


                // The template is reused across instances, so the colour must be set in both
                // branches or one instance's colour would carry over to the next.
                if (instanceEmitter.useColor)
                {
                    Unity52to53.ParticleSystem.Particle.SetStartColor(ref particle, instanceEmitter.color);
                }
                else
                {
                    Unity52to53.ParticleSystem.Particle.SetStartColor(ref particle, batchedParticleSystem.startColor);
                }

                // Offsets the new particle by the animation object's accumulated movement, turning
                // and scaling, so it matches particles that are already animated. Example: with
                // startSize 1, prevSize 1.5 and a system start size of 0.2, the particle's start
                // size becomes 0.3.
                if (_animObject != null)
                {
                    particle.position += _animObject.prevPos - _animObject.startPos;

                    particle.rotation += _animObject.prevRotation - batchedParticleSystem.startRotation;

                    Unity52to53.ParticleSystem.Particle.SetStartSize(ref particle, (_animObject.prevSize / _animObject.startSize) * batchedParticleSystem.startSize);
                }

                for (int j = 0; j < burstCount; j++)
                {
                    Unity52to53.ParticleSystem.Emit(batchedParticleSystem, particle);
                }
            }
        }

        // Shifts every live particle by the animation object's change since the last frame.
        // Position and rotation are moved by the difference, and size is scaled by the ratio.
        // Example: a scale of 1.0 last frame and 1.2 now gives a sizeDelta of 1.2, so a start size
        // of 0.5 becomes 0.6.
        if(_animObject != null)
        {
            _animObject.Update();
            var posDelta = _animObject.posDelta;
            var rotationDelta = _animObject.rotationDelta;
            var sizeDelta = _animObject.sizeDelta;
            int count = batchedParticleSystem.GetParticles(_particles);
            for (int i = 0; i < count; i++)
            {
                _particles[i].position += posDelta;
                _particles[i].rotation += rotationDelta;
                var s = Unity52to53.ParticleSystem.Particle.GetStartSize(_particles[i]);
                Unity52to53.ParticleSystem.Particle.SetStartSize(ref _particles[i], s * sizeDelta);
            }
            batchedParticleSystem.SetParticles(_particles, count);
        }
    }
    private void UpdateStreamEmitters()
    {
        throw new UnityException("Not implemented yet");
    }
}
