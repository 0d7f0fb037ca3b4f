using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// VertexAnimator handles playing and stopping VertexAnimationDatas along with the coroutines that drive them.
public class VertexAnimator : MonoBehaviour
{
    public const string SUPPORTED_MATERIAL = "Atlas";
    public const string BACKFACE_NAME = "backface";

    public delegate void PerRendererMethod(Renderer renderer);
    public delegate void VertexAnimationFinishedHandler(VertexAnimator animator, VertexAnimationName animationType);

    public event VertexAnimationFinishedHandler AnimationFinished;

    [SerializeField]
    protected bool _allowAnimations = true;

    private List<Renderer> _renderers;
    private bool _allowOverrideAnimation = true;

    public IEnumerator coroutine;

    private int[] _originalLayer;
    private float _currentAnimationTime;

    private float _maxHeight;
    private float _maxWidth;

    private float _pulseValue;
    private bool _isPulsing;

    private IEnumerator _updateCoroutine;
    private VertexAnimationData _currentAnimationData;
    private VertexAnimationDataParams _currentAnimationParams;
    private PushbackEventTarget _pushbackEventTarget;

    private void Start()
    {
        _pushbackEventTarget = GetComponent<PushbackEventTarget>();
    }

    private void OnDestroy(){ 
        // Handlers are dropped so that subscribers are not called back or held after destruction.
        AnimationFinished = null;
        StopAllCoroutines();
    }

    public void ResetRenderers()
    {
        // The next call that needs renderers will search again.
        _renderers = null;
    }

    private void SearchForRenderers()
    {
        if(!NeedSearchForRenderers())
        {
            return;
        }

        // If (for some reason) a vertex animator is attached to an object that doesn't have a game object, skip this.
        if(gameObject == null)
        {
            _renderers = null;
            return;
        }

        // Setting the scale of the object to temp to ensure a reasonable expected height / width for the vertex animator.
        Vector3 tempScale = gameObject.transform.localScale;
        // Bounds are read at unit local scale so that _maxHeight and _maxWidth do not depend on
        // the object's current scale; the original scale is restored at the end.
        gameObject.transform.localScale = Vector3.one;

        _renderers = new List<Renderer>(gameObject.GetComponentsInChildren<Renderer>());
        for(int i = 0; i < _renderers.Count; i++)
        {
            // Iterate through the renderer list and get rid of materials that aren't supported
            // or we don't want to animate (particle systems / backfaces).
            if (_renderers[i] == null || _renderers[i].sharedMaterial == null || _renderers[i] is ParticleSystemRenderer || !_renderers[i].sharedMaterial.name.StartsWith(SUPPORTED_MATERIAL))
            {
                _renderers.RemoveAt(i);
                // Step back so the renderer that shifted into slot i is checked as well.
                i--;
            }
        }
        // Indices match the filtered _renderers list; EndPulsing restores layers by these same
        // indices.
        _originalLayer = new int[_renderers.Count];
        for (int i = 0; i < _renderers.Count; i++)
        {
            _originalLayer[i] = _renderers[i].gameObject.layer;
        }

        foreach(Renderer r in _renderers)
        {
            if(r == null || r.sharedMaterial == null)
            {
                continue;
            }

            // The maxima are compared against previous values and never cleared, so across
            // re-searches they only grow.
            float height = r.bounds.size.y;
            if (height > _maxHeight)
            {
                _maxHeight = height;
            }

            float width = Mathf.Max(r.bounds.size.x, r.bounds.size.z);
            if (width > _maxWidth)
            {
                _maxWidth = width;
            }

            // A render queue of 3000 is Unity's Transparent queue. These calls discard their
            // results and only make the effect materials ready ahead of use.
            if(r.sharedMaterial.shader != null && r.sharedMaterial.shader.renderQueue == 3000)
            {
                RuntimeMaterialLibrary.GetEffectMaterial(r.sharedMaterial, RuntimeMaterialLibrary.MaterialEffect.SQUISH_ANIM_TRANS, null);
            }
            else
            {
                RuntimeMaterialLibrary.GetEffectMaterial(r.sharedMaterial, RuntimeMaterialLibrary.MaterialEffect.SQUISH_ANIM, null);
                RuntimeMaterialLibrary.GetEffectMaterial(r.sharedMaterial, RuntimeMaterialLibrary.MaterialEffect.PULSE_SELECTED, null);
            }
        }

        // Restoring the original scale of the object.
        gameObject.transform.localScale = tempScale;
    }

    /// <summary>
    /// A search is needed when the list is null or empty, or when any entry has been destroyed,
    /// since Unity's == null is true for destroyed objects.
    /// </summary>
    private bool NeedSearchForRenderers()
    {
        bool needSearch = false;

        if(_renderers != null && _renderers.Count > 0)
        {
            for(int i = 0; i < _renderers.Count; i++)
            {
                if(_renderers[i] == null)
                {
                    needSearch = true;
                    break;
                }
            }
        }
        else
        {
            needSearch = true;
        }

        return needSearch;
    }

    public void RunMethodOnRenderers(PerRendererMethod method)
    {
        // check if object has been destroyed
        if (this == null || gameObject == null)
        {
            return;
        }

        SearchForRenderers();

        if(_renderers == null)
        {
            return;
        }

        foreach(Renderer r in _renderers)
        {
            if (r == null || r.sharedMaterial == null)
            {
                continue;
            }

            method(r);
        }
    }

    private void SetRenderersWithEffects(RuntimeMaterialLibrary.MaterialEffect opaqueEffect, RuntimeMaterialLibrary.MaterialEffect transparentEffect, RuntimeMaterialLibrary.MaterialEffect colorTintEffect)
    {
        RunMethodOnRenderers((Renderer renderer) =>
        {
            // The transparent check comes first, so a transparent coloured material gets the
            // transparent effect, not the tint.
            if(renderer.sharedMaterial.shader.renderQueue == 3000)
            {
                renderer.sharedMaterial = RuntimeMaterialLibrary.GetEffectMaterialFromPool(renderer.sharedMaterial, transparentEffect, null);
            }
            else if(RuntimeMaterialLibrary.IsColoredMaterial(renderer.sharedMaterial))
            {
                renderer.sharedMaterial = RuntimeMaterialLibrary.GetEffectMaterialFromPool(renderer.sharedMaterial, colorTintEffect, null);
            }
            else
            {
                renderer.sharedMaterial = RuntimeMaterialLibrary.GetEffectMaterialFromPool(renderer.sharedMaterial, opaqueEffect, null);
            }
        }
        );
    }

    private void SetRenderersWithEffects(RuntimeMaterialLibrary.MaterialEffect[] animationShaders)
    {
        //3 animationShaders should correspond to opaque, transparent, and tinted respectively
        if(animationShaders.Length < 3)
        {
            // Missing slots are padded with NONE. For example, {A} becomes {A, NONE, NONE}.
            RuntimeMaterialLibrary.MaterialEffect[] newAnimationShaders = new RuntimeMaterialLibrary.MaterialEffect[3];
            for(int i = 0; i < newAnimationShaders.Length; i++)
            {
                if(i < animationShaders.Length)
                {
                    newAnimationShaders[i] = animationShaders[i];
                }
                else
                {
                    newAnimationShaders[i] = RuntimeMaterialLibrary.MaterialEffect.NONE;
                }
            }
            animationShaders = newAnimationShaders;
        }
        SetRenderersWithEffects(animationShaders[0], animationShaders[1], animationShaders[2]);
    }

    private void SetRenderersWithEffects(RuntimeMaterialLibrary.MaterialEffect[] normalAnimationShaders, RuntimeMaterialLibrary.MaterialEffect[] pulsingAnimationShaders)
    {
        if (_isPulsing)
        {
            SetRenderersWithEffects(pulsingAnimationShaders);
        }
        else
        {
            SetRenderersWithEffects(normalAnimationShaders);
        }
    }

    private void SetMaterialProperties(KeyValuePair<string, float>[] materialProperties)
    {
        if(materialProperties == null)
        {
            return;
        }

        RunMethodOnRenderers((Renderer renderer) =>
        {
            foreach(KeyValuePair<string, float> property in materialProperties)
            {
                renderer.sharedMaterial.SetFloat(property.Key, property.Value);
            }
        }
        );
    }

    private void SetRendererMaxHeight()
    {
        RunMethodOnRenderers((Renderer renderer) =>
        {
            renderer.sharedMaterial.SetFloat("_MaxHeight", _maxHeight);
        }
        );
    }

    private void ReturnMaterialsToPool()
    {
        RunMethodOnRenderers((Renderer renderer) =>
        {
            RuntimeMaterialLibrary.ReturnEffectMaterialToPool(renderer.sharedMaterial);
        }
        );
    }

    private void ReturnToPreviousMode()
    {
        // Pooled materials must be returned while they are still assigned; the
        // SetRenderersWithEffects call below replaces sharedMaterial, so this order cannot be
        // swapped.
        ReturnMaterialsToPool();
        StopAnimationCoroutines();
        RuntimeMaterialLibrary.MaterialEffect[] modeNormalMaterials = RuntimeMaterialLibrary.NORMAL_MATERIALS;
        if (_pushbackEventTarget != null)
        {
            if (_pushbackEventTarget.IsLockedOut)
            {
                modeNormalMaterials = RuntimeMaterialLibrary.PUSHBACK_MATERIALS;
            }
        }
        SetRenderersWithEffects(modeNormalMaterials, RuntimeMaterialLibrary.PULSING_MATERIALS);
    }

    // Increments the _currentAnimationTime (based on if reversed or not) and checks to see if we've reached the end of the animation.
    // Returns true if at the end of the animation, false otherwise.
    private bool UpdateTime(float animationLength)
    {
        bool didFinish = false;

        // Reverse playback counts down from LengthSeconds to 0. For example, with length 0.5, time
        // 0.49 and deltaTime 0.02, time becomes 0.51, is clamped to 0.5 and reports finished.
        _currentAnimationTime += !_currentAnimationParams.reverseAnimation ? Time.deltaTime : -Time.deltaTime;

        if (!_currentAnimationParams.reverseAnimation && _currentAnimationTime >= animationLength)
        {
            _currentAnimationTime = animationLength;
            didFinish = true;
        }
        else if(_currentAnimationParams.reverseAnimation && _currentAnimationTime <= 0)
        {
            _currentAnimationTime = 0;
            didFinish = true;
        }

        return didFinish;
    }

    private void RaiseAnimationFinished(VertexAnimationName animationFinished)
    {
        // State is cleared before handlers run, so a handler that calls PlayAnimation sees nothing
        // playing and no override block.
        _currentAnimationData = null;
        _allowOverrideAnimation = true;

        if (AnimationFinished != null)
        {
            AnimationFinished(this, animationFinished);
        }
    }

    // Stops all coroutines on the vertex animator that are for playing animations.
    // If we are currently pulsing, we want to kill the update pulse coroutine, but leave the pulsing going.
    private void StopAnimationCoroutines()
    {
        // StopAllCoroutines here would also kill UpdatePulsingValues, so while pulsing only the
        // tracked update coroutine is stopped.
        if (_isPulsing)
        {
            if (_updateCoroutine != null)
            {
                StopCoroutine(_updateCoroutine);
                _updateCoroutine = null;
            }
        }
        else
        {
            StopAllCoroutines();
        }
        
        _currentAnimationData = null;
    }

    public bool IsPlaying()
    {
        return (_currentAnimationData != null);
    }

    public bool IsPlaying(VertexAnimationData data)
    {
        return data == _currentAnimationData;
    }

    public bool PlayAnimation(VertexAnimationData data, bool autoUpdate = true)
    {
        if (this == null || gameObject == null)
        {
            return false;
        }

        return PlayAnimation(data, new VertexAnimationDataParams(), autoUpdate);
    }

    public bool PlayAnimation(VertexAnimationData data, VertexAnimationDataParams parameters, bool autoUpdate = true)
    {
        if (!_allowAnimations)
        {
            return false;
        }

        SearchForRenderers();

        if (CanPlayAnimation(data))
        {
            // Kill any animations that are already playing.
            if (_currentAnimationData != null)
            {
                // Raises AnimationFinished for the old animation and restores its materials before
                // the new effect materials are taken.
                StopAnimation();
            }

            SVEngineNotifications.RaiseVertexAnimationPlay(gameObject, (int)data.AnimationName);

            _currentAnimationData = data;
            _currentAnimationParams = _currentAnimationData.PrepAnimationParams(parameters, _maxWidth, _maxHeight);

            // A blocking animation rejects every later PlayAnimation until it finishes or is
            // stopped.
            _allowOverrideAnimation = !_currentAnimationParams.blockOtherAnimations;

            SetRenderersWithEffects(_currentAnimationData.GetShaders(), _currentAnimationData.GetPulsingShaders());

            // Set the max height on the renderers in case the shader needs it
            SetRendererMaxHeight();

            SetMaterialProperties(_currentAnimationData.GetPrepMaterialProperties());

            // Start the animation update coroutine.
            _currentAnimationTime = !_currentAnimationParams.reverseAnimation ? 0 : _currentAnimationData.LengthSeconds;
            // When autoUpdate is false, nothing here advances _currentAnimationTime, so the prep
            // properties stay until StopAnimation.
            if (autoUpdate)
            {
                if (_updateCoroutine != null)
                {

                    StopCoroutine(_updateCoroutine);
                }
                _updateCoroutine = UpdateAnimationCoroutine();
                StartCoroutine(_updateCoroutine);
            }
            return true;
        }

        return false;
    }

    public void StopAnimation()
    {
        VertexAnimationData finishedData = _currentAnimationData;
        _currentAnimationData = null;
        ReturnToPreviousMode();

        //check if we were playing and dispatch event
        if (finishedData != null)
        {
            RaiseAnimationFinished(finishedData.AnimationName);
        }
    }

    private bool CanPlayAnimation(VertexAnimationData newAttempt)
    {
        // This returns true when _allowAnimations is false, but PlayAnimation has already returned
        // false in that case.
        bool canPlayAnim = true;

        // only check further when the animations are enabled
        if (_allowAnimations)
        {
            if (newAttempt == null)
            {
                canPlayAnim = false;
            }
            // check if the object we're playing an animation on is active
            else if (!gameObject.activeInHierarchy)
            {
                canPlayAnim = false;
            }

            // Rotation animations should take precedence over skew animations so, if we're currently rotating, don't skew.
            else if (_currentAnimationData != null && _currentAnimationData.AnimationName == VertexAnimationName.ROTATE && newAttempt.AnimationName == VertexAnimationName.SKEW)
            {
                canPlayAnim = false;
            }

            // animation was marked to not be overidden
            else if (!_allowOverrideAnimation && _currentAnimationData != null)
            {
                canPlayAnim = false;
            }
        }

        return canPlayAnim;
    }

    private IEnumerator UpdateAnimationCoroutine()
    {
        while (true)
        {
            // this can be set to null by something stopping the animations elsewhere
            if (_currentAnimationData == null)
            {
                break;
            }

            // If we've finished playing the animation...
            if (UpdateTime(_currentAnimationData.LengthSeconds))
            {
                // With holdOnLastFrame the loop never breaks by itself; it keeps reapplying the
                // final frame every frame until StopAnimation or a stop elsewhere clears
                // _currentAnimationData.
                if (_currentAnimationParams.holdOnLastFrame)
                {
                    _currentAnimationTime = !_currentAnimationParams.reverseAnimation ? _currentAnimationData.LengthSeconds : 0;
                }
                else
                {
                    break;
                }
            }

            // Otherwise, update the properties based on the time, which could be up to several frames.
            SetMaterialProperties(_currentAnimationData.GetMaterialPropertiesAtTime(_currentAnimationTime, _currentAnimationParams));
            yield return null;
        }

        // when we've reached the end, automatically call StopAnimation.
        if (_currentAnimationData != null) {
            StopAnimation();
        }
    }

    public void StartPulsing(bool useOverlayLayer)
    {
        if (this == null || gameObject == null || _isPulsing)
        {
            return;
        }


		// This is set before anything else so that SetRenderersWithEffects and
		// StopAnimationCoroutines take their pulsing branches.
		_isPulsing = true;

		SearchForRenderers();

        // Store the current animation.
        VertexAnimationData curAnimation = _currentAnimationData;
        VertexAnimationDataParams curParams = _currentAnimationParams;

        if (useOverlayLayer)
        {
            int overlayLayer = LayerMask.NameToLayer("Overlay");
            if (_renderers != null)
            {
                for(int i = 0; i < _renderers.Count; i++)
                {
                    if(null != _renderers[i] && null != _renderers[i].gameObject)
                    { _renderers[i].gameObject.layer = overlayLayer; }
                }
            }
        }

        SetRenderersWithEffects(RuntimeMaterialLibrary.PULSING_MATERIALS);

        // Change the pulsing materials to the pulsing "selection" alpha.
        RunMethodOnRenderers((Renderer renderer) =>
        {
            renderer.sharedMaterial.SetFloat("_Fade", VertexAnimationConstants.Instance.SelectedAlpha);
        });

        // With _isPulsing already true, this stops only the animation update coroutine and clears
        // _currentAnimationData. The PlayAnimation call below therefore restarts the stored
        // animation from its start time with the pulsing shaders, and it raises no
        // AnimationFinished for the interrupted run. If nothing was playing, curAnimation is null
        // and CanPlayAnimation rejects it.
        StopAnimationCoroutines();
        StartCoroutine(UpdatePulsingValues());
        PlayAnimation(curAnimation, curParams);
    }

    public void EndPulsing()
    {
        // Set pulsing to false and fix back the renderers.
        _isPulsing = false;

        if (this != null && this._renderers != null && _originalLayer != null)
        {
            for (int i = 0; i < _renderers.Count; i++)
            {
                if (_renderers[i] != null && _renderers[i].gameObject != null && _originalLayer.Length > i)
                {
                    _renderers[i].gameObject.layer = _originalLayer[i];
                }
            }
        }

        ReturnToPreviousMode();
    }

    private IEnumerator UpdatePulsingValues()
    {
        while (true)
        {
            // Update the current pulse value.
            _pulseValue += VertexAnimationConstants.Instance.GetPulseDelta() * Time.deltaTime;

            // Determine what the proper color value should be.
            float finalValue = 1 - Mathf.Abs(Mathf.Cos(_pulseValue));
            float pulseStrength = VertexAnimationConstants.Instance.PulseStrength;

            Color finalColor = VertexAnimationConstants.Instance.PulseColor * finalValue * pulseStrength;
            // Alpha stays fully opaque regardless of the intensity scaling applied to the colour.
            finalColor.a = 1f;

            float pulseIntensity = finalValue * pulseStrength;

            // Set the current pulse value globally for any part of the game to use.
            Shader.SetGlobalColor("q_selectPulseColor", finalColor);
            Shader.SetGlobalFloat("g_selectPulseValue", pulseIntensity);

            //if aoe shaders are enabled, treat pulseintensity as a hard flag
            if (AreaOfEffectManager.Instance.EnableAoeShaders)
            {
                Shader.SetGlobalFloat("g_selectPulseValueAoe", pulseIntensity);
            }

            yield return null;
        }
    }
}
