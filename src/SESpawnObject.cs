/*
 * Creates an object through a finder, places it at a position from a PositionFinder, applies
 * optional rotation and scale, and finishes. OnStart runs the virtual SpawnObject coroutine only
 * when validation has not failed. The base coroutine just calls SpawnObjectHelper, which either
 * finishes or fails the effect and returns the instance to overriding code.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Spawns an FTUE specific object, but doesn't necessarily wait for the spawning to complete.
/// </summary>
public class SESpawnObject : SVSequenceEffect 
{
    [SerializeField,Tooltip("The object identifier which will be used to create the object instance")] protected GameObjectFinder _objectIdentifier;
    [SerializeField, Tooltip("The position to spawn the object at")] protected PositionFinder _positionFinder;
    /// <summary>
    /// A zero vector leaves the instance's own rotation as it is.
    /// </summary>
    [SerializeField, Tooltip("Optional euler angles rotation to spawn with")] protected Vector3 _rotation;
    /// <summary>
    /// Vector3.one means no scaling. When the object has a particle system, only x is used.
    /// </summary>
    [SerializeField] protected Vector3 _scale = Vector3.one;

    #region Base Class Overrides
    protected override void OnValidateTask()
    {
        base.OnValidateTask();
        // None of the three checks returns early, so one validation can call Fail several times.
        if (_objectIdentifier == null || !_objectIdentifier.ValidateFinder())
        {
            Fail("No object identifier or id specified to create an object!");
        }

        if(!_positionFinder.IsValid)
        {
            Fail("No Position Finder specified to place the object at the correct position!");
        }

        if(!_positionFinder.ValidateFinder())
        {
            Fail("Position Finder validation failed!");
        }
    }

    protected override void OnStart()
    {
        if (!Failed)
        {
            StartCoroutine(SpawnObject());
        }
    }

    #endregion Base Class Overrides
    protected virtual IEnumerator SpawnObject()
    {
        SpawnObjectHelper();
        yield break;
    }

    protected virtual GameObject SpawnObjectHelper()
    {
        GameObject objectInstance = null;
        // TryGetTarget is expected to create the instance here. A false result fails the effect
        // and returns null.
        if (!_objectIdentifier.TryGetTarget(out objectInstance))
        {
            Fail("Failed to create object!");
        }
        else
        {
            Vector3 startLocation = Vector3.zero;
            if (_positionFinder.TryGetPosition(out startLocation))
            {
                objectInstance.transform.position = startLocation;
                if (_rotation != Vector3.zero)
                {
                    objectInstance.transform.localEulerAngles = _rotation;
                }
                if (_scale != Vector3.one)
                {
                    // If any child has a particle system, the transform is not scaled; particle
                    // sizes are multiplied by _scale.x instead. For example, _scale (2,2,2) turns
                    // a startSize of 0.5 into 1.
                    ParticleSystem ps = objectInstance.GetComponentInChildren<ParticleSystem>();
                    if (ps != null)
                    {
                        ps.startSize *= _scale.x;
                        // Live particles are rescaled too. The buffer holds maxParticles,
                        // GetParticles fills numParticles of it, and only those are written back.
                        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ps.maxParticles];
                        int numParticles = ps.GetParticles(particles);

                        for (int i = 0; i < numParticles; i++)
                        {
                            float startSize = Unity52to53.ParticleSystem.Particle.GetStartSize(particles[i]);
                            Unity52to53.ParticleSystem.Particle.SetStartSize(ref particles[i], startSize * _scale.x);
                        }
                        ps.SetParticles(particles, numParticles);
                    }
                    else
                    {
                        objectInstance.transform.localScale = new Vector3(_scale.x, _scale.y, _scale.z);
                    }
                }

                Finish();
            }
            else
            {
                Fail("Failed to get a position to place the object at!");
                // The created instance is destroyed when no position is found, so a failed spawn
                // leaves no object behind.
                GameObject.Destroy(objectInstance);
            }
        }

        return objectInstance;
    }
}
