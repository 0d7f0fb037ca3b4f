/*
 * Switches particle emission on or off for every system in the assigned array at once; an
 * unassigned array is ignored.
 */
using UnityEngine;

public class ParticleGroup : MonoBehaviour
{
    [SerializeField]
    protected ParticleSystem[] _particleSystems;
    public void EnableEmission(bool enable)
    {
        if(_particleSystems == null)
        {
            return;
        }

        for(int i = _particleSystems.Length - 1; i >= 0; --i)
        {
            Unity52to53.ParticleSystem.SetEmissionEnabled(_particleSystems[i], enable);
        }
    }

}
