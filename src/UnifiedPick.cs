/*
 * Drives a pick marker that follows a target building. It finds child nodes of the pick's
 * highest-priority display, sets the item particle from the item name, and switches between
 * collectable and non-collectable visuals from the target's harvest state. UpdatePick is a polling
 * coroutine that StartUpdatePick restarts on selection, check-mark, resource and item-cap changes.
 * It retries every 0.1 s until the display and item name are ready, then shows the item and stops.
 * Resource and cap notifications are subscribed in Start and unsubscribed in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;


public class UnifiedPick : SVGuitarPick
{
	private GameObject _pickInstance;
	private GameObject _cannotHarvest;
	private GameObject _canHarvest;
	private GameObject _itemDisplay;

	[SerializeField] protected string _itemName;
	[SerializeField] protected bool _displayNonHarvestable;		// True if the pick should do an update of harvestableBuilding state

	private GameObject _target;
	private HarvestableBuilding _harvestableBuilding;
	private ProductionBuilding _productionBuilding;
	private AchievementBuilding _achievementBuilding;
	private SpecialistSpawnerBuilding _specialistSpawnerBuilding;
	public CityProject _cityProject;

    [SerializeField] protected GameObject _prefabToSpawn;
	private GameObject _spawn;
	/// <summary>
	/// True once the icon particle has been applied for the current _itemName; SelectItem clears it
	/// when the name changes, so UpdateParticle applies it again.
	/// </summary>
	private bool _atlasIndexSet;

	private SVUIFollowTarget _followTarget;

	/// <summary>
	/// Holds the running UpdatePick so that a restart can stop the previous one first.
	/// </summary>
	private IEnumerator _coroutine;
	public float vfxSecs = 3.0f;

	private void Awake()
	{
		_followTarget = this.gameObject.GetComponent<SVUIFollowTarget>();
	}

    protected override void Start()
	{
		base.Start();

		// Start depends on Awake having fetched the follow component and on its Target already
		// being set.
		Transform targetTransform = _followTarget.Target;
		_target = targetTransform.gameObject;
		_harvestableBuilding = _target.GetComponent<HarvestableBuilding>();
		_productionBuilding = _target.GetComponent<ProductionBuilding>();
		_specialistSpawnerBuilding = _target.GetComponent<SpecialistSpawnerBuilding>();
		_achievementBuilding = _target.GetComponent<AchievementBuilding>();

		SVEngineNotifications.ResourceChanged += HandleResourceChanged;
		CappedInventory.ItemCapUpdated += HandleItemCapUpdated;
	}

	/// <summary>
	/// Polling restarts each time the pick is enabled.
	/// </summary>
	protected override void OnEnable()
	{
		StartUpdatePick();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		SVEngineNotifications.ResourceChanged -= HandleResourceChanged;
		CappedInventory.ItemCapUpdated -= HandleItemCapUpdated;
	}

	private void HandleItemCapUpdated(string itemName, int delta)
	{
		UpdateHarvest();
		// The delay makes the first check wait one frame.
		StartUpdatePick(true);
	}

	private void HandleResourceChanged(string inventoryName, string itemName, int amount, int delta, string reason)
	{
		UpdateHarvest();
		StartUpdatePick(true);
	}

	public void SelectItem(string name)
	{
		if (_itemName != name)
		{
			_atlasIndexSet = false;
		}
		_itemName = name;
		if (_pickInstance == null)
			InitializePickInstance();

		if (_pickInstance != null)
		{
			// The previous display is hidden before the node is looked up again.
			if (_itemDisplay != null)
				_itemDisplay.SetActive(false);

			Transform child = _pickInstance.transform.Find("ItemSelect");
			_itemDisplay = (child == null) ? null : child.gameObject;
			if (_itemDisplay == null)
			{
				Debug.LogError("Attempted to select item " + (name ?? "null") + " but it was not found in the ItemSelect node.");
			}
			else
			{
				// UpdateParticle acts only once per item name, so repeated selections of the same
				// name skip it.
				UpdateParticle();
			}
		}

		StartUpdatePick();
	}

	public void SetCheckMark(bool on)
	{
		if (_pickInstance == null)
			InitializePickInstance();

		if (_pickInstance != null)
		{
			if (_itemDisplay != null)
				_itemDisplay.SetActive(false);

			Transform child = _pickInstance.transform.Find("cornerMark");
			if (child != null)
			{
				ParticleBatchComponent particle = child.GetComponent<ParticleBatchComponent>();
				particle.enabled = on;
			}

			UpdateParticle();
		}

		StartUpdatePick();
	}

	private void UpdateParticle()
	{
		if (!_atlasIndexSet && !string.IsNullOrEmpty(_itemName))
		{
			_atlasIndexSet = true;
			ParticleSystemInitializer.SetParticleFromIcon(_itemName, _itemDisplay);

			// Deactivating stops this object's coroutines, and reactivating runs OnEnable, which
			// starts UpdatePick again.
			if (gameObject.activeInHierarchy)
			{
				gameObject.SetActive(false);
				gameObject.SetActive(true);
			}

			StartUpdatePick();
		}
	}

	public void SpawnVfx(GameObject obj)
	{
		// While a spawned effect exists, further calls do nothing.
		if(_prefabToSpawn != null && _spawn == null)
		{
			_spawn = Object.Instantiate(_prefabToSpawn) as GameObject;
			_spawn.transform.parent = obj.transform;
			_spawn.transform.localPosition = Vector3.zero;
			// The offset is scaled by the target's x scale; with an offset of (0,2,0) and a scale
			// of 1.5, the local position becomes (0,3,0).
			_spawn.transform.localPosition += _followTarget.WorldOffset;
            _spawn.transform.localPosition *= _followTarget.Target.localScale.x;

			ParticleSystem ps = _spawn.GetComponentInChildren<ParticleSystem>();
			// This line requires a ParticleSystem somewhere in the spawned prefab.
			ParticleSystemInitializer.SetParticleFromIcon(_itemName, ps.gameObject);

			if(gameObject.activeInHierarchy)
			{
				ps.gameObject.SetActive(false);
				ps.gameObject.SetActive(true);
			}

			StartUpdatePick();
		}
	}

	public void RemoveVfx()
	{
		if(_spawn != null)
		{
			Object.Destroy(_spawn);
			if(gameObject.activeInHierarchy)
			{
				gameObject.SetActive(false);
				gameObject.SetActive(true);
			}
		}
	}
	/// <summary>
	/// A single shared instance serves every pick, so the polling loop allocates no new wait
	/// objects.
	/// </summary>
	private static WaitForSeconds _waitForSeconds = new WaitForSeconds(0.1f);
	protected IEnumerator UpdatePick(bool delay = false)
	{
		if (delay)
		{
			yield return null;
		}

		while (true)
		{
			// When _shouldDestroy is set, the pick removes its own GameObject instead of updating.
			if (_shouldDestroy)
			{
				Object.Destroy(gameObject);
				yield break;
			}

			if (_pickInstance == null)
			{
				InitializePickInstance();
			}

			// The display stays hidden until the item name is known.
			if (_pickInstance != null && _itemDisplay == null)
			{
				Transform itemDisplayTransform = _pickInstance.transform.Find("ItemSelect");
				_itemDisplay = (itemDisplayTransform == null) ? null : itemDisplayTransform.gameObject;
				if (_itemDisplay != null)
				{
					_itemDisplay.SetActive(false);
				}
			}

			// We have to restart the coroutine because the item name was not yet set.
			if (_pickInstance != null && _pickInstance.activeSelf && _itemDisplay != null && !string.IsNullOrEmpty(_itemName))
			{
				// NOTE: This is a bit of a hack, fixes an intermittent error where the _itemDisplay object reference becomes null.
				// Possibly related to interruption by the SVGuitarDirector
				if (_itemDisplay == null)
				{
					Transform itemDisplayTransform = _pickInstance.transform.Find("ItemSelect");
					_itemDisplay = (itemDisplayTransform == null) ? null : itemDisplayTransform.gameObject;
				}
				if (_itemDisplay != null)
				{
					_itemDisplay.SetActive(true);
					UpdateParticle();
					UpdateHarvest();
					// Polling ends after the first successful display; later changes need
					// StartUpdatePick to run again.
					yield break;
				}
			}

			yield return _waitForSeconds;
		}
	}

	private void UpdateHarvest()
	{
		if (_cannotHarvest != null && _canHarvest != null && _target != null && _displayNonHarvestable)
		{
			// Defaults to true, so a target that has only an AchievementBuilding always shows the
			// collectable node.
			bool canHarvest = true;
			if (_cityProject != null)
			{
				// A city project takes precedence over every building component.
				canHarvest = (_cityProject.State == CityProject.CityProjectState.CompleteConfirmation);
			}
			else if (_harvestableBuilding != null)
			{
				canHarvest = _harvestableBuilding.CanHarvestLoot(true);
			}
			else if (_productionBuilding != null)
			{
				canHarvest = _productionBuilding.CanHarvestAnyProductionOrder();
			}
			else if (_specialistSpawnerBuilding != null)
			{
				canHarvest = _specialistSpawnerBuilding.CanHarvestLoot();
			}
			else if (_achievementBuilding == null)
			{
				Debug.LogError("Cannot determine harvest state");
				_displayNonHarvestable = false;	// set to false to not keep logging it
			}

			_canHarvest.SetActive(canHarvest);
			_cannotHarvest.SetActive(!canHarvest);
		}
	}

	private void InitializePickInstance()
	{
		MultiDisplayGuitarPick mdgp = GetComponent<MultiDisplayGuitarPick>();
		// Without this component the pick cannot find its display, so the object destroys itself.
		if (mdgp == null)
		{
			Debug.LogError("UnifiedPick is written to use a MultiDisplayGuitarPick. Destroying: " + this);
			Object.Destroy(gameObject);
			return;
		}

		// This can be null while there is nothing to display; UpdatePick retries on its next pass.
		_pickInstance = mdgp.HighestPriorityInfo;
		if (_pickInstance == null) {
			return;
		}

		_cannotHarvest = (_pickInstance.transform.Find("NonCollectable") == null) ? null : _pickInstance.transform.Find("NonCollectable").gameObject;
		_canHarvest = (_pickInstance.transform.Find("Collectable") == null) ? null : _pickInstance.transform.Find("Collectable").gameObject;

		Transform itemDisplayTransform = _pickInstance.transform.Find("ItemSelect");
		_itemDisplay = (itemDisplayTransform == null) ? null : itemDisplayTransform.gameObject;
		if (_itemDisplay != null)
		{
			_itemDisplay.SetActive(false);
		}
	}

	private void StartUpdatePick(bool delay = false)
	{
		// Coroutines cannot start on a disabled or inactive object, so requests made then are
		// dropped until OnEnable restarts polling.
		if (this.enabled && this.gameObject.activeInHierarchy)
		{
			if (_coroutine != null)
				StopCoroutine(_coroutine);
			_coroutine = UpdatePick(delay);
			StartCoroutine(_coroutine);
		}
	}
}
