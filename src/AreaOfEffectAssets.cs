using UnityEngine;

/// <summary>
/// The prefabs the area-of-effect views instantiate: the range indicator put around a selected
/// source and the floating bonus label shown when a source gives its bonus. Set on the scene's
/// assets object; made empty on first use when there is none.
/// </summary>
public class AreaOfEffectAssets : MonoBehaviourSingleton<AreaOfEffectAssets>
{
	// The range indicator sits on a child of its prefab (a recycled indicator's parent is the instance's root), so the
	// prefabs are held as their root objects; callers take their gameObject.
	[SerializeField]
	protected GameObject _areaOfEffectIndicatorPrefab;

	[SerializeField]
	protected GameObject _areaOfEffectBonusIndicatorPrefab;

	public static AreaOfEffectAssets Instance
	{
		get { return Singleton; }
	}

	public GameObject AreaOfEffectIndicatorPrefab
	{
		get { return _areaOfEffectIndicatorPrefab; }
	}

	public GameObject AreaOfEffectBonusIndicatorPrefab
	{
		get { return _areaOfEffectBonusIndicatorPrefab; }
	}
}
