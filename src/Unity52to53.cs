/*
 * Static wrappers that express older level-loading and particle calls through SceneManager and the
 * particle module API. The Application members read the active scene or load scenes by build index
 * or name, either singly or additively. The ParticleSystem members emit one particle built from a
 * Particle value, and read or write the emission module's enabled flag and rate.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Unity52to53
{
	public static class Application
	{
		public static int levelCount
		{
			get { return SceneManager.sceneCountInBuildSettings; }
		}

		public static int loadedLevel
		{
			get { return SceneManager.GetActiveScene().buildIndex; }
		}

		public static string loadedLevelName
		{
			get { return SceneManager.GetActiveScene().name; }
		}

		public static void LoadLevel(int index)
		{
			SceneManager.LoadScene(index);
		}

		public static void LoadLevel(string name)
		{
			SceneManager.LoadScene(name);
		}

		public static void LoadLevelAdditive(string name)
		{
			SceneManager.LoadScene(name, LoadSceneMode.Additive);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			return SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
		}
	}

	public static class ParticleSystem
	{
		public static void Emit(UnityEngine.ParticleSystem particleSystem, UnityEngine.ParticleSystem.Particle particle)
		{
			// Each listed field of the particle is copied into EmitParams, and one particle is
			// emitted with them; any field not copied keeps its EmitParams default.
			var emitParams = new UnityEngine.ParticleSystem.EmitParams();
			emitParams.angularVelocity = particle.angularVelocity;
			emitParams.angularVelocity3D = particle.angularVelocity3D;
			emitParams.axisOfRotation = particle.axisOfRotation;
			emitParams.position = particle.position;
			emitParams.randomSeed = particle.randomSeed;
			emitParams.rotation = particle.rotation;
			emitParams.rotation3D = particle.rotation3D;
			emitParams.startColor = particle.startColor;
			emitParams.startLifetime = particle.startLifetime;
			emitParams.startSize = particle.startSize;
			emitParams.velocity = particle.velocity;

			particleSystem.Emit(emitParams, 1);
		}

		public static bool GetEmissionEnabled(UnityEngine.ParticleSystem system)
		{
			return system.emission.enabled;
		}

		public static void SetEmissionEnabled(UnityEngine.ParticleSystem system, bool enable)
		{
			// Setting a property on the module value applies it to the system itself, so the local
			// is not written back.
			var emission = system.emission;
			emission.enabled = enable;
		}

		public static float GetEmissionRate(UnityEngine.ParticleSystem system)
		{
			var rate = system.emission.rate;
			// Only a constant rate reduces to one float, held in constantMax; any curve or
			// two-constant mode throws NotSupportedException.
			switch (rate.mode)
			{
				case ParticleSystemCurveMode.Constant:
					return rate.constantMax;
				default:
					throw new NotSupportedException();
			}
		}

		public static void SetEmissionRate(UnityEngine.ParticleSystem system, float rate)
		{
			var emission = system.emission;
			// Whatever mode the rate had is replaced by a constant, so a later GetEmissionRate
			// returns this value.
			emission.rate = new UnityEngine.ParticleSystem.MinMaxCurve(rate);
		}

		public static class Particle
		{
			public static float GetStartSize(UnityEngine.ParticleSystem.Particle particle)
			{
				return particle.startSize;
			}

			/// <summary>
			/// Particle is a struct, so ref is needed for the new size to reach the caller's copy.
			/// </summary>
			public static void SetStartSize(ref UnityEngine.ParticleSystem.Particle particle, float size)
			{
				particle.startSize = size;
			}

			public static void SetStartColor(ref UnityEngine.ParticleSystem.Particle particle, Color color)
			{
				particle.startColor = color;
			}
		}
	}
}
