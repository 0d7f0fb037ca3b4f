using System.Collections;
using UnityEngine;

/// <summary>
/// Plays particle effects in the city: an effect prefab (or one named under Prefabs/FX/) is
/// instantiated under a parent at a local position. DestroyEffectWhenComplete removes an effect
/// once its particle systems have finished, plus a delay. Made on first use when the scene has
/// none.
/// </summary>
public class SVParticleEffectManager : MonoBehaviourSingleton<SVParticleEffectManager>
{
	public const string EFFECTS_PATH = "Prefabs/FX/";

	public static SVParticleEffectManager Instance
	{
		get { return Singleton; }
	}

	/// <summary>
	/// Plays the effect of that name (Prefabs/FX/name). An effect that is not shipped stands as an
	/// empty object of that name, so the caller can still place and time it.
	/// </summary>
	public GameObject Play(Transform parent, string effectName, Vector3 localPosition)
	{
		GameObject prefab = SVAssetManager.Load<GameObject>(EFFECTS_PATH + effectName);
		if (prefab == null)
		{
			GameObject placeholder = new GameObject(effectName);
			Place(placeholder, parent, localPosition);
			return placeholder;
		}
		return Play(parent, prefab, localPosition, false);
	}

	/// <summary>
	/// Instantiates the effect under the parent at the local position and starts its particle
	/// systems; with restart, systems already playing in the prefab start again from the
	/// beginning. Null when there is no prefab.
	/// </summary>
	public GameObject Play(Transform parent, GameObject effectPrefab, Vector3 localPosition, bool restart)
	{
		if (effectPrefab == null)
		{
			return null;
		}
		GameObject effect = Instantiate(effectPrefab) as GameObject;
		effect.name = effectPrefab.name;
		Place(effect, parent, localPosition);

		ParticleSystem[] systems = effect.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < systems.Length; i++)
		{
			if (restart)
			{
				systems[i].Stop();
			}
			if (!systems[i].isPlaying)
			{
				systems[i].Play();
			}
		}
		return effect;
	}

	private static void Place(GameObject effect, Transform parent, Vector3 localPosition)
	{
		effect.transform.parent = parent;
		effect.transform.localPosition = localPosition;
	}

	/// <summary>
	/// Destroys the effect once none of its particle systems is alive any more, delay seconds
	/// after that.
	/// </summary>
	public static void DestroyEffectWhenComplete(GameObject effect, float delay)
	{
		if (effect == null)
		{
			return;
		}
		Instance.StartCoroutine(DestroyWhenComplete(effect, delay));
	}

	private static IEnumerator DestroyWhenComplete(GameObject effect, float delay)
	{
		while (effect != null && IsAlive(effect))
		{
			yield return null;
		}
		if (effect == null)
		{
			yield break;
		}
		yield return new WaitForSeconds(delay);
		if (effect != null)
		{
			Destroy(effect);
		}
	}

	private static bool IsAlive(GameObject effect)
	{
		ParticleSystem[] systems = effect.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < systems.Length; i++)
		{
			if (systems[i].IsAlive())
			{
				return true;
			}
		}
		return false;
	}
}
