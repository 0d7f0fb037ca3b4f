/*
 * Drives a pooled traffic vehicle. OnSpawn configures navigation and steering from a ProtoVehicle
 * record. OnDespawn stops movement and interactions and returns the pooled fade material.
 * CanDespawn reports true once the vehicle has been seen and has then left view. Fading runs as a
 * hand-stepped IEnumerator: FadeIn or FadeOut builds it and advances it once, Update advances it
 * each frame, and SetVisible cancels it. The fade puts a pooled material on the child renderer and
 * restores the cached shared material when it finishes or is cancelled.
 */
using UnityEngine;
using System;
using System.Collections;
using SimpleAI.Navigation;
using FQL.Events;

[RequireComponent(typeof(NavigationAgent), typeof(PathAgentComponent), typeof(InteractionController))]
public class Vehicle : MonoBehaviour
{
    /// <summary>
    /// Stats record from the latest OnSpawn; it supplies speed, acceleration, rotation speed and
    /// vehicle type.
    /// </summary>
    private ProtoVehicle _vehicleData = null;

    // Steering Code
    private SteeringGrid _obstacleGrid = null;
    private bool _isVisible;
    private InteractionController _interactionController;

    private enum eFadeState
    {
        kNone,
        kIn,
        kOut
    }

    // fade in/out code
    private IEnumerator _fadeProcess;
    /// <summary>
    /// kOut is what IsFadingOut reports; the state goes back to kNone whenever the fade enumerator
    /// finishes or is discarded.
    /// </summary>
    private eFadeState _fadeState = eFadeState.kNone;

    // Despawn code
    private bool enteredIntoView = false;

    // Cached values defaulted on spawn
    private Material _sharedMaterial;
    /// <summary>
    /// Pooled material held only during a fade; while it is non-null it must go back to
    /// MaterialPool, which the fade's end, SetVisible or OnDespawn does.
    /// </summary>
    private Material _fadeMaterial;
    private NavigationAgent _navigation;
    private VehicleSteeringAgent _steering;

    public string PoolName { get; set; }

    public NavigationAgent Navigation
    {
        get { return _navigation; }
    }

    public VehicleSteeringAgent VehicleSteering
    {
        get
        {
            return _steering;
        }
    }

    public ProtoVehicle VehicleData
    {
        get { return _vehicleData; }
    }

    public bool IsVisible
    {
        get { return _isVisible; }
    }

    public bool IsFadingOut
    {
        get { return _fadeState == eFadeState.kOut; }
    }

    public void OnSpawn(ProtoVehicle vehicleData)
    {
        _fadeState = eFadeState.kNone;
        _vehicleData = vehicleData;

        if (GetComponent<PathAgentComponent>() != null)
        {
            GetComponent<PathAgentComponent>().Init(VehiclePathManager.Instance);
        }

        // The steering agent is built only on the first spawn of this component and kept when the
        // pool reuses it, so later spawns only Reset and reconfigure it.
        if (VehicleSteering == null)
        {
            TrafficManager instance = SVSingleton<TrafficManager>.Get();
            SteeringGridComponent steeringComp = instance.steeringGridComponent;

            VehicleSteeringAgent steering = new VehicleSteeringAgent(steeringComp.SteeringGrid);
            steering.animationMap = gameObject.GetComponent<VehicleAnimations>();
            Navigation.Steering = steering;
            _steering = steering;
            _obstacleGrid = steeringComp.SteeringGrid;
        }

        if (Navigation.Steering != null)
        {
            Navigation.Steering.Reset();
        }

        Navigation.Init(vehicleData.speed, false);
        // Acceleration and rotation are written on every spawn, so a reused agent takes this
        // ProtoVehicle's values.
        Navigation.Steering.AccelerationRate = vehicleData.acceleration;
        Navigation.Steering.RotationSpeed = vehicleData.rotationSpeed;

        if (vehicleData.vehicleType == eVehicleType.kDeliveryTruck)
        {
            // Only delivery trucks have their wait limit set here, to 4.
            VehicleSteeringAgent steering = (VehicleSteeringAgent)Navigation.Steering;
            steering.MaxSecondsToWait = 4f;
        }

        cachedRenderer = GetComponentInChildren<Renderer>();
        _sharedMaterial = cachedRenderer != null ? cachedRenderer.sharedMaterial : null;

        if (cachedRenderer == null)
        {
            Debug.LogError(" Vehicle Has no renderer " + name);
        }

        // Clears the seen flag so CanDespawn waits for this spawn to come into view before it can
        // report true.
        enteredIntoView = false;
    }

    public void OnDespawn()
    {
        Navigation.Stop();

        _interactionController.Stop(true);    

        // Drops the fade so a pooled vehicle comes back with no fade state or borrowed material.
        StopAllCoroutines();
        _fadeProcess = null;
        _fadeState = eFadeState.kNone;
        cachedRenderer = null;

        if (_fadeMaterial != null)
        {
            MaterialPool.ReturnMaterialToPool(_fadeMaterial);
            _fadeMaterial = null; // Clear out the reference to the material
        }
    }

    public bool RunInteraction(Interaction interaction, Action<Interaction, GameObject> onComplete = null)
    {
        return _interactionController.RunInteraction(interaction, onComplete, true);
    }

    public void SetVisible(bool isVisible)
    {
        // A live fade enumerator is discarded here rather than run to its end, so its
        // restore-and-return tail never runs; this block does that work instead.
        if (_fadeProcess != null)
        {
            // Exited a fading state, so restore the shared material and continue
            Renderer renderer = GetComponentInChildren<Renderer>();
            renderer.sharedMaterial = _sharedMaterial;

            _fadeProcess = null;
            _fadeState = eFadeState.kNone;
            cachedRenderer = renderer;

            if (_fadeMaterial != null)
            {
                MaterialPool.ReturnMaterialToPool(_fadeMaterial);
                _fadeMaterial = null; // Clear out the reference to the material
            }
        }
        SVGameObjectUtil.SetVisible(transform, isVisible);
        _isVisible = isVisible;
    }

    public void FadeIn(float fadeTime)
    {
        if (CityDefconManager.AreEffectsShown())
        {
            // When CityDefconManager reports effects hidden, no fade starts and the state is left
            // unchanged.
            _fadeState = eFadeState.kIn;
            _fadeProcess = Fade(0f, 1f, fadeTime);
            // The first MoveNext puts the fade material on and applies the starting alpha this
            // frame; Update continues the fade from the next frame.
            _fadeProcess.MoveNext();
        }
    }

    public void FadeOut(float fadeTime)
    {
        if (CityDefconManager.AreEffectsShown())
        {
            _fadeState = eFadeState.kOut;
            _fadeProcess = Fade(1f, 0f, fadeTime);
            _fadeProcess.MoveNext();
        }
    }

    //----- Message Methods -----//
    void Awake()
    {
        _isVisible = true;
        _navigation = GetComponent<NavigationAgent>();
        _interactionController = (InteractionController)gameObject.GetComponent<InteractionController>();
    }

    void Update()
    {
        // MoveNext returning false means the fade loop ended and already restored the material, so
        // only the state needs clearing.
        if (_fadeProcess != null && !_fadeProcess.MoveNext())
        {
            _fadeProcess = null;
            _fadeState = eFadeState.kNone;
        }
    }

    private IEnumerator Fade(float fromAlpha, float toAlpha, float duration)
    {
        Renderer vehicleRenderer = GetComponentInChildren<Renderer>();

        // Setup and swap out the material for the fade
        if (_fadeMaterial == null && TrafficManager.Instance != null)
        {
            // A new material is borrowed only when none is held, so a FadeOut started mid-FadeIn
            // reuses the same pooled material.
            _fadeMaterial = MaterialPool.GetMaterialFromPool(TrafficManager.Instance.fadeMaterial);

            // Make sure we use the correct texture for the texture
            _fadeMaterial.mainTexture = _sharedMaterial.mainTexture;
        }

        vehicleRenderer.material = _fadeMaterial;

        float startTime = Time.time;
        float endTime = startTime + duration;
        while (Time.time < endTime)
        {
            // Fraction of the duration elapsed. For a fade from 1 to 0 over 2 s, 0.5 s in gives
            // 0.25 and an alpha of 0.75. A zero duration skips the loop, so this line never
            // divides by zero.
            float totalDeltaTime = (Time.time - startTime) / duration;
            float alpha = Mathf.Lerp(fromAlpha, toAlpha, totalDeltaTime);
            _fadeMaterial.SetFloat("_Fade", alpha);

            // Wait until next update
            yield return null;
        }

        // Reset to the original material
        vehicleRenderer.material = _sharedMaterial;

        if(_fadeMaterial != null)
        {
            MaterialPool.ReturnMaterialToPool(_fadeMaterial);
            _fadeMaterial = null;
        }
    }

    /// <summary>
    /// The first call that finds the renderer visible marks the vehicle as seen, and a later call
    /// that finds it not visible returns true. A vehicle never seen on screen is never reported as
    /// despawnable.
    /// </summary>
    public bool CanDespawn()
    {
        if (enteredIntoView && cachedRenderer.isVisible == false)
        {
            return true;
        }
        else if (enteredIntoView == false && cachedRenderer.isVisible)
        {
            enteredIntoView = true;
        }

        return false;
    }

    #region OBJECT VARIABLES

    /// <summary>
    /// Child renderer found on spawn and again by SetVisible; CanDespawn reads its visibility and
    /// OnDespawn clears it.
    /// </summary>
    public Renderer cachedRenderer { get; set; }

    #endregion
}
