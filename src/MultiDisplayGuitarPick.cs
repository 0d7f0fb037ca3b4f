/*
 * Shows one of several pick displays for a building, chosen by camera distance. Start creates
 * instances for non-2D entries under the follow target, while 2D entries use their container
 * directly. A coroutine started in OnEnable re-evaluates visibility every timeBetweenUpdates
 * seconds. The first entry in array order whose squared limit exceeds the squared camera distance
 * is enabled and the rest are disabled. Unless _checkDistance is set, the loop stops once an entry
 * has become active. OnDestroy destroys the created non-2D instances.
 */
using System;
using System.Collections;
using UnityEngine;

public class MultiDisplayGuitarPick : MonoBehaviour {
	/// <summary>
	/// Number of seconds between updates - defaults to 0.25f
	/// </summary>
	[HideInInspector]
	public float timeBetweenUpdates = 0.25f;
	
	private GuitarPickDisplayInfo _activeInfo;
	
	[SerializeField] protected CityUIFollowTarget _followTarget;
	[Tooltip("Order matters -- Earlier picks have priority over later ones")]
	[SerializeField] protected GuitarPickDisplayInfo[] _pickInfos;
	[SerializeField] protected bool _enforceBillboardRotation;
	[SerializeField] protected Vector3 _rotationToEnforce; 
	[SerializeField] protected bool _checkDistance;

	private Transform _buildingTransform;

	public bool needsRemoteCollider;
	public Vector3 remoteColliderDimensions;
	
	private WaitForSeconds _wait;

	public GameObject ActiveInfo {
		get {
			return (_activeInfo != null) ? _activeInfo.pickInstance : null;
		}
	}
	
	public GameObject HighestPriorityInfo {
		get {
			// Always returns the first entry's instance, whether or not it is the one currently
			// shown.
			return (_pickInfos != null && _pickInfos.Length > 0) ?  _pickInfos[0].pickInstance : null;				
		}
	}
		
	private void Awake() {
		_wait = new WaitForSeconds(timeBetweenUpdates);
	}
	
	private void Start() {
		// Every entry starts disabled until the first visibility pass picks one.
		foreach (GuitarPickDisplayInfo info in _pickInfos) {
			SetupPickInstance(info);

			info.SetEnabled(false);
		}
		
		_buildingTransform = _followTarget.Target;
	}
	
	private void OnEnable() {
		// A new loop starts on every enable. OnDisable hides all entries.
		this.StartCoroutine(UpdateLoop());
	}
			
	private void OnDisable() {
		for (int i = 0; i < _pickInfos.Length; ++i) {
			_pickInfos[i].SetEnabled(false);
		}
	}
	
	private void OnDestroy() {
		foreach(var info in _pickInfos) {
			if (!info.is2D && info.pickInstance != null) {
				Destroy(info.pickInstance);
			}
		}
	}
	
	private void SetupPickInstance(GuitarPickDisplayInfo info) {
		if (!info.is2D) {
			GameObject pickInst;

			// In debug mode the configured container is copied. Otherwise the manager supplies an
			// empty pick.
			if(SVGuitarPickManager.Instance.DebugPicksEnabled) {
				pickInst = Instantiate(info.pickContainer);
			} else {
				pickInst = SVGuitarPickManager.Instance.CreateEmptyPick();

			}

			Transform pickTransform = pickInst.transform;
			pickTransform.parent = _followTarget.Target;
			pickTransform.localScale = Vector3.one;
			pickTransform.localRotation = Quaternion.identity;
			// The world position comes from the target's local position plus the offset. The
			// resulting local position is then scaled by the target's x scale, so a scale of 2
			// doubles it.
			pickTransform.position = _followTarget.Target.localPosition + _followTarget.WorldOffset;
			pickTransform.localPosition *= _followTarget.Target.localScale.x;
			
			info.pickInstance = pickInst;
			
			// Sets up the pick so touches on it reach this object: a BoxCollider (sized only when
			// newly added), event forwarding aimed at this GameObject, a single registration in
			// the touch delegate, and the Entities layer.
			if (needsRemoteCollider) {
				var col = pickInst.GetComponent<BoxCollider>();
				if (col == null) {
					col = pickInst.AddComponent<BoxCollider>();
					col.size = remoteColliderDimensions;
				}
				
				var fwEvents = pickInst.GetComponent<ForwardEventsFromGameboard>();
				if (fwEvents == null) {
					fwEvents = pickInst.AddComponent<ForwardEventsFromGameboard>();
					fwEvents.onClick = true;
				}
				
				fwEvents.target = gameObject;
				
				var touchDelegate = pickInst.GetComponent<SVTouchDelegate>();
				if (touchDelegate == null) {
					touchDelegate = pickInst.AddComponent<SVTouchDelegate>();
				} 
				
				if (touchDelegate.TouchBehaviors == null) {
					touchDelegate.TouchBehaviors = new System.Collections.Generic.List<SVTouchBehavior>(0);
				}
				
				if (!touchDelegate.TouchBehaviors.Contains(fwEvents)) {
					touchDelegate.TouchBehaviors.Add(fwEvents);
				}
				
				string nme = "Entities";
				pickInst.layer = LayerMask.NameToLayer(nme);
			}
		}
		else {
			info.pickInstance = info.pickContainer;
		}
		
		info.multiDisplay = this;
	}
	
	/// <summary>
	/// Visibility and rotation run before the break check, and the flag is only set after a wait,
	/// so one more full pass runs after the loop decides to stop.
	/// </summary>
	private IEnumerator UpdateLoop() {
		bool shouldBreak = false;
		
		while (true) {
			UpdatePickVisibility();
			
			if (_enforceBillboardRotation) {
				foreach (GuitarPickDisplayInfo info in _pickInfos) {
					if ((info.pickInstance != null)) {
						info.pickInstance.transform.rotation = Quaternion.Euler(_rotationToEnforce);
					}
				}
			}
			
			if (shouldBreak) {
				yield break;
			}
			
		    yield return _wait;
			
			// Once an entry is showing and distance checks are off, later camera moves no longer
			// switch entries.
			if (_activeInfo != null && !_checkDistance) {
				shouldBreak = true;
			}
		}
	}
	
	public void UpdatePickVisibility() {			
		// With no building or camera, nothing is toggled and the previous choice stays.
		if (_buildingTransform != null && SVBaseCameraController.ActiveCamera != null) {
			Vector3 camPos = SVBaseCameraController.ActiveCamera.transform.position;
			// Compared with squared limits, so a _maxDisplayDistance of 1000 is tested against
			// 1,000,000.
			float buildingDist = CityTools.DSquared(_buildingTransform.position, camPos);

			bool foundActive = false;
	
			// When no entry qualifies, all are disabled but _activeInfo keeps its previous entry.
			for(int i = 0; i < _pickInfos.Length; ++i) {
				GuitarPickDisplayInfo info = _pickInfos[i];
				if (buildingDist < info.maxDisplayDistanceSquared && !foundActive) {
					info.SetEnabled(true);
					_activeInfo = info;
					foundActive = true;
				} else {
					info.SetEnabled(false);
				}
			}
		}
	}

	[Serializable]
	protected class GuitarPickDisplayInfo {
		public GameObject pickContainer;
		[HideInInspector]
		public GameObject pickInstance;
		[HideInInspector]
		public MultiDisplayGuitarPick multiDisplay;
		public bool is2D = true;
		
		[SerializeField] protected float _maxDisplayDistance = 1000;
		
		public float maxDisplayDistanceSquared {
			get {
				return _maxDisplayDistance * _maxDisplayDistance;
			}
		}
		
		public bool IsEnabled() {
			return (pickInstance != null) && pickInstance.activeInHierarchy;
		}
		
		/// <summary>
		/// The active state is changed only when it differs. For 2D entries the follow target is
		/// forced to update on both enable and disable, and every child widget is switched on when
		/// culling is enabled and the target is visible.
		/// </summary>
		public void SetEnabled(bool enabled) {
			if (pickInstance != null) {
				if (pickInstance.activeInHierarchy != enabled) {
					pickInstance.SetActive(enabled);
				}
				
				if (is2D) {
					multiDisplay._followTarget.ForceUpdate();
					if (multiDisplay._followTarget.CullingEnabled && multiDisplay._followTarget.Visible) {
						var widgets = multiDisplay.gameObject.GetComponentsInChildren<UIWidget>();
						foreach (var widget in widgets) {
							widget.enabled = true;
						}
					}
				}
			}
		}
	}
}
