/*
 * Drives a scaffolding box: it keeps the box's own BuildingRotation in step with the building's,
 * fills its behaviour slots with construction-worker peeps, and starts an optional visual effect.
 * Setup links the building's rotation. OnRotated is the shared refresh called by Setup, AddPeeps,
 * entity loading and the wave request. Peeps either work in their slots or, after
 * MakePeepsOnScaffoldingTurnAndWaveAtCamera, wave toward a fixed diagonal while the sound source
 * and effect are switched off. Peeps are respawned when leaving visit mode and despawned on
 * destroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Scaffolding : MonoBehaviour {
    
    [System.Serializable]
    public class ScaffoldingVFx {
        public GameObject prefab;
        /// <summary>
        /// Local scale applied to the instantiated effect.
        /// </summary>
        public Vector3 scale                                                            = Vector3.one;
    }

    public ScaffoldingVFx _scaffoldingVfx;

    private GameObject _scaffVFX;    
    
    private List<Peep>                  _peeps                                              = null;
    /// <summary>
    /// Nothing in this class clears it once set, so later respawns also place peeps in wave mode.
    /// </summary>
    private bool                        _peepsMarkedToWave                                  = false;
    private BuildingRotation            _buildingRotation                                   = null;
    private BuildingRotation            _scaffoldRotation                                   = null;
	
	public GameObject soundSource;
 
    private void Awake() {
        // Reuses a BuildingRotation already on the box or adds one, so OnRotated has a scaffold
        // rotation to set.
        _scaffoldRotation = GetComponent<BuildingRotation>();
        if (_scaffoldRotation == null) {
            _scaffoldRotation = gameObject.AddComponent<BuildingRotation>();
        }

        SVEntityChunkManager.LoadAddedEntitiesComplete += OnEntitiesLoaded;
        SVVisitModeManager.VisitModeChanged += HandleVisitModeChanged;
    }

    private void HandleVisitModeChanged(bool visitMode){
        if(visitMode==false){
            AddPeeps();
        }
    }

    private void OnEntitiesLoaded() {
        // Unsubscribes before refreshing, so only the first load completion re-applies rotation.
        SVEntityChunkManager.LoadAddedEntitiesComplete -= OnEntitiesLoaded;
        OnRotated(null, null);
    }
	
    public void Setup(BuildingRotation br) {
        // Moves the Changed subscription from any previous building rotation to the new one, so
        // only one building drives this box.
        if (_buildingRotation != null) {
            _buildingRotation.Changed -= OnRotated;
        }

        _buildingRotation = br;
        
        if (_buildingRotation != null) {
            _buildingRotation.Changed += OnRotated;
        }

        OnRotated(null, null);
    }

    IEnumerator Start () {
        // Waits one frame, so spawning happens after the first frame's Start calls.
        yield return null;

		AddPeeps();
        InstatiateVfx();
		ParticlesEmit();

	}
	
	void AddPeeps() {
        // Despawns earlier peeps first, so calling this again on a visit-mode change does not
        // stack peeps.
        RemovePeeps();

        BehaviorSlotSets slotSets = SVGameObjectUtil.GetComponentInChildren<BehaviorSlotSets>(gameObject);
        
        // GET TYPE DATA
        ProtoPeep proto_geo = SVProtoDatabase.GetDataByTypeAndId<ProtoPeep>("peep_adultMaleGeneric_construction");

        _peeps = new List<Peep>();
        
        int NumSlots = slotSets.NumSlotSets;
        // Spawns one peep per slot transform in every non-null slot set; a failed spawn leaves
        // that slot empty.
        for (int j = 0; j < NumSlots; j++) {
            BehaviorSlotSet slotSet = slotSets.GetSlotSet(j);
            
            if (slotSet == null) {
                continue;
            }

            for (int i = 0; i < slotSet.SlotTransforms.Count; i++) {
                // INSTANTIATE THE PEEP
                GameObject peepObject = PeepManager.Instance.SpawnPeep(proto_geo);
                if (peepObject == null) {
                    continue;
                }
                _peeps.Add(peepObject.GetComponent<Peep>());

                Transform peepTransform = peepObject.transform;
                peepTransform.parent = slotSet.SlotTransforms[i];
                peepTransform.localPosition = Vector3.zero;
                peepTransform.localRotation = Quaternion.identity;

                PeepInteractionController pic = peepObject.GetComponent<PeepInteractionController>();

                // The slot index i is local to this slot set, and the set's name tells the claim
                // which set it belongs to.
                slotSets.ClaimSlot(peepObject, i, slotSet.name);

                // CREATE ANIMATION FOR PEEP TO FACE THE CORRECT DIRECTION
                if (!_peepsMarkedToWave) {
                    PeepInteraction action = new PIUseSlot(slotSets.gameObject, 
                                                            i, true, true, slotSet.name);
                    pic.EnqueueInteraction(action);
                }
                else {
                    BuildingRotation b = BuildingRotation.GetComponentOnGameObjectOrParent(gameObject);
                    if (b != null && b.IsFootprintRotated90Degrees) {
                        Vector3 scale = peepTransform.localScale;
                        peepTransform.localScale = new Vector3(scale.x, scale.y, -scale.z);
                    }
                }
            }
        }

        // Re-applies rotation and, in wave mode, starts the wave on the new peeps.
        OnRotated(null, null);
    }

    public void MakePeepsOnScaffoldingTurnAndWaveAtCamera() {
        _peepsMarkedToWave = true;
        OnRotated(null, null);
    }

    private void OnRotated(object sender, BuildingRotationEventArgs eventArgs) {
        // Without Setup there is no building rotation, so neither the box orientation nor the
        // peeps are updated.
        if (_buildingRotation == null) {
            return;
        }

        bool isRotated = _buildingRotation.IsFootprintRotated90Degrees;

        if (_scaffoldRotation != null) {
            // The box follows only whether the building footprint is turned 90 degrees, choosing
            // between Clockwise90 and Identity.
            _scaffoldRotation.SetState(isRotated ? BuildingRotation.OrientationState.Clockwise90 : BuildingRotation.OrientationState.Identity);
        }

        if (_peepsMarkedToWave && _peeps != null) {
            if (soundSource != null) {
                soundSource.SetActive(false);
            }
            
            if (_scaffVFX != null) {
                _scaffVFX.SetActive(false);
            }

            foreach (Peep peep in _peeps) {
                if (peep != null) {
                    Vector3 forward;
                    // Fixed diagonal facing: (-1,0,1) normalised, or (-1,0,-1) when rotated; the
                    // look point is 10 units out along it.
                    forward = isRotated ? (new Vector3(-1, 0, -1)).normalized : (new Vector3(-1, 0, 1)).normalized;

                    Vector3 lookPos = peep.transform.position + (forward * 10.0f);
                    // A duration of Single.MaxValue keeps the wave running with no practical end.
                    PIAnimate piAnim = new PIAnimate("wave", System.Single.MaxValue, lookPos);
                    peep.Controller.RunInteraction(piAnim, null, true);
                }
            }
        }
        else if (!_peepsMarkedToWave && _peeps != null && soundSource != null) {
            // In working mode with peeps present, the sound source is switched back on.
            soundSource.SetActive(true);
        }
    }

    private void OnDestroy() {
        SVEntityChunkManager.LoadAddedEntitiesComplete -= OnEntitiesLoaded;
        SVVisitModeManager.VisitModeChanged -= HandleVisitModeChanged;

        if (_buildingRotation != null) {
            _buildingRotation.Changed -= OnRotated;
        }

        RemovePeeps();
    }
    
    private void RemovePeeps() {
        if (_peeps != null) {
            foreach (Peep p in _peeps) {

                if (p != null) {
                    p.DespawnImmediate();
                }
            }
            // Null marks that no peeps exist, which OnRotated checks before touching sound or
            // peeps.
            _peeps = null;
        }
    }
    
    private void InstatiateVfx() {
        if (_scaffoldingVfx.prefab != null) {
            // The effect is parented to the box with the configured scale, so it moves and rotates
            // with the scaffolding.
            _scaffVFX = (GameObject)Object.Instantiate(_scaffoldingVfx.prefab);
            _scaffVFX.transform.parent = transform;
            _scaffVFX.transform.localPosition = Vector3.zero;
            _scaffVFX.transform.localRotation = Quaternion.identity;
            _scaffVFX.transform.localScale = _scaffoldingVfx.scale;
        }
    }
    
    private void ParticlesEmit() {
        // Emission is enabled on every particle system under the box, including any in the box
        // prefab itself, but only when an effect prefab is configured.
        if (_scaffoldingVfx.prefab != null) {
            ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();

            if (particles.Length > 0) {
                foreach (ParticleSystem p in particles) {
                    Unity52to53.ParticleSystem.SetEmissionEnabled(p, true);
                }
            }
        }
    }
}
