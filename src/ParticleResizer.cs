/*
 * Start collects the child particle systems once, so systems added later are not resized.
 * LateUpdate then walks that array every frame.
 */
using UnityEngine;

/// <summary>
/// Scales the start values of every child particle system by size once, then rescales the velocity
/// of each newly emitted particle once.
/// </summary>
public class ParticleResizer : MonoBehaviour
{
	
	public float size =1f;

	ParticleSystem[] pSystems;
	Vector3 sizeVector3;
	ParticleSystem.Particle[] particles;
	int count;
	Vector3 velocity;


	void Start() {
		PopulateParticleSystems();

		sizeVector3 = new Vector3(size, size, size);

		if (pSystems.Length > 0) {
			foreach (ParticleSystem pSys in pSystems) {
				ResizePartSys(pSys);
			}
		}
	}

	void LateUpdate() {
		foreach (ParticleSystem pSys in pSystems) {
			ResizeIndiParticle(pSys);
		}
	}



	void PopulateParticleSystems() {
		pSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
	}
	
	void ResizePartSys(ParticleSystem sys){
		// Lifetime is scaled by the same factor as size. The transform's local position and scale
		// are multiplied component-wise, so a size of 2 doubles all of them.
		sys.startSize *= size;
		sys.startLifetime *= size;
		Vector3 pos = sys.transform.localPosition;
		Vector3 newPos = VFXGlobals.MultVector3(pos, sizeVector3);
		sys.transform.localPosition = newPos;
		Vector3 scale = sys.transform.localScale;
		Vector3 newScale = VFXGlobals.MultVector3(scale, sizeVector3);
		sys.transform.localScale = newScale;
	}

	void ResizeIndiParticle(ParticleSystem sys){ 

		particles = new ParticleSystem.Particle[sys.particleCount];
		count = sys.particleCount;
		
		sys.GetParticles(particles);
		for (int i = 0; i<count; i++) {
			// A particle's age is its start lifetime minus its remaining lifetime. One younger
			// than a frame was just emitted, so its velocity is scaled on that frame; for example,
			// (0,1,0) becomes (0,2,0) at size 2.
			if (particles[i].startLifetime - particles[i].lifetime < Time.deltaTime) {
				velocity = VFXGlobals.MultVector3(particles[i].velocity, sizeVector3);
				particles[i].velocity = velocity;
			}
		}

		sys.SetParticles(particles, count);

		particles = null;
		count =0;
		
	}


}
