/*
 * Plays the assigned particle system together with its child systems.
 */
using UnityEngine;

public class StartParticleSystem : MonoBehaviour
{

	public ParticleSystem SystemToPlay;

	public void PlayParticle () {
		SystemToPlay.Play(true);
	}
}
