/*
 * Controls one pedestrian's life cycle: setup, fading in and out, and despawning. Awake caches the
 * animator, interaction controller and NavigationAgent, and gives the agent a PeepSteeringAgent
 * when a steering grid exists. Start finds the renderer and reports the spawn to PeepManager.
 * FadeIn and FadeOut put a pooled fade material on the renderer and tween its colour through one
 * shared ZTween sequence. The sequence's final step either restores the original shared material
 * or calls DespawnImmediate. Each path that drops the pooled material hands it back to
 * MaterialPool first.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(ModelReference))]
public class Peep : MonoBehaviour
{
    /// <summary>
    /// Only read by Despawn; when true, Despawn schedules DespawnImmediate to run one second later
    /// through Invoke.
    /// </summary>
    private bool _destroyOnDespawn;

    /// <summary>
    /// Single sequence shared by FadeIn and FadeOut; each new fade resets the old one before
    /// replacing it, so only one fade is driven at a time.
    /// </summary>
    private ZTween.Sequence _fadeInTween;
    private OptimizedAnimator _optimizedAnimator;

    /// <summary>
    /// Original shared material, saved before a fade material goes on the renderer. It is captured
    /// only while null, so a fade started during another fade still remembers the true original.
    /// ReenableOptimizedAnimator puts it back and clears it.
    /// </summary>
    private Material _sharedMaterial;
    /// <summary>
    /// Pooled material borrowed for the current fade, returned to MaterialPool by
    /// ReenableOptimizedAnimator, DespawnImmediate or OnDestroy.
    /// </summary>
    private Material _fadeMaterial;

    protected Renderer _renderer;

    protected bool _despawning;

    public bool Despawning
    {
        get { return _despawning; }
    }

    public bool Fading
    {
        get { return _fadeInTween != null && _fadeInTween.IsRunning(); }
    }

    public bool Available { get; set; }

    public bool CanInterrupt
    {
        get
        {
            // True only while the object is active and Available, and no current interaction
            // objects to being interrupted; a missing controller or interaction counts as
            // interruptible.
            return (gameObject != null && gameObject.activeInHierarchy && Available) && 
                (Controller == null || Controller.CurrentPeepInteraction == null || Controller.CurrentPeepInteraction.CanInterrupt());
        }
    }

    public ProtoPeep PeepData { get; set; }

    public PeepInteractionController Controller { get; private set; }

    public NavigationAgent NavAgent { get; private set; }

    private void Awake()
    {
        _optimizedAnimator = GetComponent<OptimizedAnimator>();

        _despawning = false;

        Available = false;

        if (GetComponent<PathAgentComponent>() != null)
        {
            GetComponent<PathAgentComponent>().Init(PeepPathManager.Instance);
        }

        Controller = GetComponent<PeepInteractionController>();

        NavAgent = GetComponent<NavigationAgent>();
        SteeringGridComponent sgc = SVSingleton<SteeringGridComponent>.Get();
        // The steering is replaced only when a SteeringGridComponent singleton exists; otherwise
        // NavAgent keeps the steering it already had.
        if(sgc != null) { NavAgent.Steering = new PeepSteeringAgent(sgc.SteeringGrid); }
    }

    private void Start()
    {
        // FadeIn refuses to run and returns 0 until this call has set _renderer.
        GetRenderer();

        if (!PeepManager.Instance)
            return;

        PeepManager.Instance.HandlePeepSpawned(this);
    }

    public void ReenableOptimizedAnimator()
    {
        // Unity's overloaded equality makes this true once the component is destroyed, so a late
        // tween callback does nothing.
        if (this == null) return;

        if (_optimizedAnimator != null)
        {
            _optimizedAnimator.Hide(false);
        }

        // Restores the saved shared material and clears it, so the next fade captures afresh.
        if (_sharedMaterial != null && _renderer != null)
        {
            _renderer.sharedMaterial = _sharedMaterial;
            _sharedMaterial = null;
        }
        if (_fadeMaterial != null)
        {
            MaterialPool.ReturnMaterialToPool(_fadeMaterial);
            _fadeMaterial = null;
        }
    }

    public void Despawn(bool immediate = false)
    {
        // Later calls are ignored once despawning has begun.
        if (_despawning)
            return;

        _despawning = true;
        if (_destroyOnDespawn) { Invoke("DespawnImmediate", 1); }
    }

    public void DespawnImmediate()
    {
        if (this == null)
        {
            Debug.LogError("Despawning a destroyed PedestrianNavigationAgent");
            return;
        }

        // Restores the material and returns the fade material before the rest of the teardown.
        ReenableOptimizedAnimator();

        if(_fadeInTween != null)
        {
            // Dropping the sequence makes Fading report false afterwards.
            _fadeInTween.Reset();
            _fadeInTween = null;
        }

        StopAllCoroutines();
        OptimizedAnimator ani = GetComponent<OptimizedAnimator>();
        if (ani != null)
        {
            // Hidden again, because ReenableOptimizedAnimator has just unhidden it.
            ani.Hide(true);
        }

        NavigationNotifications.RaisePeepDestroyed(this.gameObject);
        
        if (_fadeMaterial != null)
        {
            MaterialPool.ReturnMaterialToPool(_fadeMaterial);
            _fadeMaterial = null;
        }

        // The object is deactivated rather than destroyed, which also makes CanInterrupt false
        // through activeInHierarchy.
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        if (_fadeMaterial != null)
        {
            MaterialPool.ReturnMaterialToPool(_fadeMaterial);
            _fadeMaterial = null;
        }
    }

    private Material GetFadeMaterial()
    {
        return MaterialPool.GetMaterialFromPool(BehaviorManager.Instance.peepFadeMaterial);
    }
    /// <summary>
    /// Returns durationSecs so callers can wait for the fade. When effects are shown, the renderer
    /// starts fully transparent black with the animator hidden and tweens to white. Otherwise the
    /// sequence only waits, keeping the same timing.
    /// </summary>
    public float FadeIn(float durationSecs)
    {
        if (_renderer == null)
        {
            Debug.LogError("Renderer has not been setup yet, wait for Start to be called on this object, and the model will be instantiated.");
            return 0;
        }

        if (_fadeInTween != null)
        {
            _fadeInTween.Reset();
        }

        _fadeInTween = ZTween.CreateSequence(true);
        if (CityDefconManager.AreEffectsShown())
        {
            if (_sharedMaterial == null)
            {
                _sharedMaterial = _renderer.sharedMaterial;
            }

            _renderer.material = _fadeMaterial = GetFadeMaterial() as Material;

            //Set to starting values
            _fadeMaterial.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);

            if (_optimizedAnimator != null)
            {
                _optimizedAnimator.Hide(true);
            }

            if (_fadeInTween != null)
            {
                _fadeInTween.Reset();
            }

            // The getter supplies the fade material's current colour as the tween's start value;
            // the updater interpolates towards white by the eased ratio.
            _fadeInTween.Custom(gameObject, Color.white, durationSecs,
                (GameObject go, System.Object to) =>
                {
                    return _fadeMaterial.color;
                },
                (GameObject go, System.Object from, System.Object to, ZTween.EaseFunction ease, float ratio) =>
                {
                    ZTweenUtil.ColorUpdate(_renderer.sharedMaterial, from, to, ease, ratio);
                });
        }
        else
        {
            _fadeInTween.WaitFor(durationSecs);
        }

        //ResetMaterial
        _fadeInTween.WaitFor(0.0f, (data) =>
        {
            ReenableOptimizedAnimator();
        });
        

        return durationSecs;
    }

    /// <summary>
    /// Mirrors FadeIn, going from opaque white to transparent. With despawn true, the peep is
    /// deactivated at the end. With despawn false, the fade material stays on until
    /// ReenableOptimizedAnimator, DespawnImmediate or OnDestroy.
    /// </summary>
    public float FadeOut(float durationSecs, bool despawn = true)
    {
        if (_fadeInTween != null)
        {
            _fadeInTween.Reset();
        }

        _fadeInTween = ZTween.CreateSequence(true);
        if (CityDefconManager.AreEffectsShown())
        {
            if (_fadeInTween != null)
            {
                _fadeInTween.Reset();
            }

            if (_sharedMaterial == null)
            {
                _sharedMaterial = _renderer.sharedMaterial;
            }

            _renderer.material = _fadeMaterial = GetFadeMaterial() as Material;

            //Set to starting values
            _fadeMaterial.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

            _fadeInTween.Custom(gameObject, new Color(0.0f, 0.0f, 0.0f, 0.0f), durationSecs,
                (GameObject go, System.Object to) =>
                {
                    return _fadeMaterial.color;
                },
                (GameObject go, System.Object from, System.Object to, ZTween.EaseFunction ease, float ratio) =>
                {
                    ZTweenUtil.ColorUpdate(_fadeMaterial, from, to, ease, ratio);
                });
        }
        else
        {
            _fadeInTween.WaitFor(durationSecs);
        }

        //Despawn peep after fade out
        if (despawn)
        {
            _fadeInTween.WaitFor(0.0f, (data) =>
            {
                DespawnImmediate();
            });
        }
        
        return durationSecs;
    }

    private void GetRenderer()
    {
        _renderer = null;
        
        // Passing true includes renderers on inactive children.
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(true);
        // Temp fix to work around the peep not appearing properly. Quick fix for a release candidate.
        foreach(Renderer r in renderers)
        {
            // Prefers the first renderer whose shared material name contains "CityTextureAtlas".
            // For example, with renderers [shadow, body using the atlas], the body is chosen.
            if(r.sharedMaterial != null && r.sharedMaterial.name.Contains("CityTextureAtlas"))
            {
                _renderer = r;
                break;
            }
        }
        if (renderers.Length > 0)
        {
            // Falls back to the first renderer found; with no renderers at all, _renderer stays
            // null and an error is logged.
            _renderer = _renderer ?? renderers[0];
        }
        
        if (_renderer == null)
        {
            Debug.LogError("Peep.GetRenderer is null" + gameObject.name);
        }

    }
}
