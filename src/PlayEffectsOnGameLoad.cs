/*
 * Plays every assigned particle system once entity loading completes, then unsubscribes so later
 * load completions do not replay them.
 */
using UnityEngine;

public class PlayEffectsOnGameLoad : MonoBehaviour
{
    [SerializeField]
    protected ParticleSystem[] _particleSystems;

    private void Awake()
    {
        SVEntityChunkManager.LoadAddedEntitiesComplete += OnGameDidLoad;
    }

    private void OnGameDidLoad()
    {
        foreach(var ps in _particleSystems)
        {
            ps.Play();
        }
        
        SVEntityChunkManager.LoadAddedEntitiesComplete -= OnGameDidLoad;
    }
}
