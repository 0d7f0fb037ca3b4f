/*
 * Draws and animates a ground indicator that shows how far an obstruction's area of effect
 * reaches. StartIndicator records the effect and obstruction, sizes the parent transform from the
 * effect's ranges and the obstruction's footprint, and then calls ShowAoeInfluence to activate it
 * and play a clip. StopIndicator either hides it at once or plays a deselect clip and deactivates
 * it after the clip's length. Each Update keeps the parent over the obstruction and writes the
 * colors into the renderers' shared materials, scaled by alpha. Destroying the indicator raises a
 * static event while _raiseDestroyEvent is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class AreaOfEffectIndicator : MonoBehaviour
{
    /// <summary>
    /// Multiplies the alpha of both base and outline colors on every Update; StartIndicator resets
    /// it to 1.
    /// </summary>
    public float alpha = 1.0f;

    private const float RING_TIME_OFFSET = 1.0f;
    private const int AOE_Y_LAYER = -10;
    private const float RING_EXPAND_TIME = 1.25f;
    private const float FILL_SCALE_COEFFICIENT = 0.975f;
    public const float ANIMATION_SCALE_TIME = 0.3f;
    public const float ANIMATION_HOLD_TIME = 0.8f;
    public const float ANIMATION_FADE_TIME = 0.8f;
    public const float ANIMATION_BASE_PULSE_TIME = 2.0f;
    public const float PASSIVE_FADE_TIME = 2.0f;

    [SerializeField]
    protected Renderer[] _outlineRenderers;

    [SerializeField]
    protected Renderer _baseRenderer;
    
    private bool _raiseDestroyEvent = true;

    private SVObstruction _obstruction;
    private ProtoAreaOfEffect _areaOfEffect;
    /// <summary>
    /// Any running sequence is reset and dropped at the start of every ShowAoeInfluence call.
    /// </summary>
    private ZTween.Sequence _tweener;
    private Color _originalColor;
    private Color _targetColor;
    private Color _outlineColor;
    /// <summary>
    /// Holds the pending deselect coroutine so a later show can stop it before it hides the object.
    /// </summary>
    private IEnumerator _disableCoroutine;

    [SerializeField]
    protected Animation _animation;

    [SerializeField]
    protected Transform _indicatorParent;
    /// <summary>
    /// Lerp factor from _originalColor toward _targetColor; Color.Lerp clamps it to 0..1, and
    /// StartIndicator resets it to 0.
    /// </summary>
    private float _animationTimer;

    public enum AnimationType
    {
        /// <summary>
        /// NONE means no clip (and an instant hide on stop), CLIP plays the default or deselect
        /// clip, and SECONDARY plays AOE_Secondary with the second outline visible.
        /// </summary>
        NONE,
        CLIP,
        SECONDARY
    }

    public delegate void AoeIndicatorDestroyedDelegate(AreaOfEffectIndicator aoeIndicator);
    /// <summary>
    /// The event is static, so one subscriber hears about every indicator and receives the
    /// destroyed instance.
    /// </summary>
    public static event AoeIndicatorDestroyedDelegate AoeIndicatorDestroyed;

    public SVObstruction Obstruction
    {
        get { return _obstruction; }
    }

    void Awake()
    {
        if (_animation == null)
        {
            _animation = GetComponentInChildren<Animation>();
        }
    }

    public void Update()
    {
        // The indicator follows the obstruction only while one is assigned, sitting 0.2 units
        // above its snapped position.
        if (_obstruction != null &&
            _obstruction.transform != null)
        {
            _indicatorParent.position = _obstruction.SnappedPosition + (Vector3.up * 0.2f);
        }

        UpdateRendererColorsWithAlpha();
    }

    private void UpdateRendererColorsWithAlpha()
    {
        // With original alpha 0.8, target 0.4 and timer 0.5, the lerp gives 0.6, and alpha 0.5
        // then makes it 0.3.
        Color baseColor = Color.Lerp(_originalColor, _targetColor, _animationTimer);
        baseColor.a = baseColor.a * alpha;
        // Writing to sharedMaterial changes every renderer that shares that material, not only
        // this indicator.
        _baseRenderer.sharedMaterial.color = baseColor;
        for (int i = 0; i < _outlineRenderers.Length; i++)
        {
            Color outlineColor = _outlineColor;
            outlineColor.a = outlineColor.a * alpha;
            _outlineRenderers[i].sharedMaterial.color = outlineColor;
        }
    }

    void OnDestroy()
    {
        if (_raiseDestroyEvent &&
            AoeIndicatorDestroyed != null)
        {
            AoeIndicatorDestroyed(this);
        }
    }

    private void ShowAoeInfluence(bool enable, AnimationType animationType = AnimationType.NONE)
    {
        if (_tweener != null)
        {
            _tweener.Reset();
            _tweener = null;
        }

        if (enable)
        {
            gameObject.SetActive(true);
            if (_disableCoroutine != null)
            {
                StopCoroutine(_disableCoroutine);
                _disableCoroutine = null;
            }

            // toggle between animation frame
            Animation anim = _animation;
            // This assumes at least two outline renderers; the second one is visible only for
            // SECONDARY.
            _outlineRenderers[1].gameObject.SetActive(animationType == AnimationType.SECONDARY);

            // If we have a clip, play it.
            if (anim != null)
            {
                string clipName = "AOE_Secondary";
                // The secondary clip's length is read for every type, but only SECONDARY uses it,
                // to time FinishSecondaryAnimation.
                float animationTime = anim[clipName].length;
                anim.gameObject.SetActive(true);
                anim.Stop();
                if (animationType == AnimationType.SECONDARY)
                {
                    anim.Play(clipName);
                    StartCoroutine(FinishSecondaryAnimation(animationTime));
                }
                else
                {
                    anim.Play();
                }
            }
        }
        else
        {
            // The deselect path starts a coroutine, which needs an active object, so an already
            // inactive indicator is left as it is.
            if (gameObject.activeInHierarchy)
            {
                if (animationType == AnimationType.NONE)
                {
                    gameObject.SetActive(false);
                }
                else
                {
                    float animationTime = _animation.GetClip("AOE_Deselect").length;

                    _animation.Stop();
                    _animation.Play ("AOE_Deselect");

                    // The coroutine is kept in _disableCoroutine so that re-enabling before it
                    // fires can cancel the pending hide.
                    _disableCoroutine = DelayedDisable(animationTime);
                    StartCoroutine(_disableCoroutine);                    
                }
            }
        }
    }

    private IEnumerator DelayedDisable(float timeSecs)
    {
        yield return new WaitForSeconds(timeSecs);

        if (gameObject != null)
        {
            gameObject.SetActive(false);
        }
    }

    private IEnumerator FinishSecondaryAnimation(float delaySecs)
    {
        yield return new WaitForSeconds(delaySecs);
        // After the secondary clip ends, the extra outline is hidden and the looping state moves
        // to AOE_Shake.
        _outlineRenderers[1].gameObject.SetActive(false);
        _animation.Stop();
        _animation.Play("AOE_Shake");
    }

    private void AnimationComplete(bool enable)
    {
        _tweener = null;
        if (gameObject != null)
        {
            gameObject.SetActive(enable);
        }
    }

    public void StartIndicator(ProtoAreaOfEffect areaOfEffect, SVObstruction obstruction, Material areaOfEffectMaterial, Material areaOfEffectOutlineMaterial, AnimationType animationType = AnimationType.NONE)
    {
        // Setup runs only when the effect or the obstruction changes; repeated starts for the same
        // pair reuse the stored colors.
        if (_areaOfEffect != areaOfEffect || _obstruction != obstruction)
        {
            SetupIndicator(areaOfEffect, obstruction, areaOfEffectMaterial, areaOfEffectOutlineMaterial);
        }

        // This overrides the scale set in SetupIndicator with the range on both sides plus the
        // footprint; for example, range X 3 and size X 2 give ObstructionToIso(8).
        _indicatorParent.localScale = new Vector3(
            SVObstructionManager.ObstructionToIso((_areaOfEffect.GetRangeX(obstruction.isRotated) * 2) + obstruction.currentSizeX),
            0.0f,
            SVObstructionManager.ObstructionToIso((_areaOfEffect.GetRangeZ(obstruction.isRotated) * 2) + obstruction.currentSizeZ));

        _animationTimer = 0;
        alpha = 1;

        // For NONE the colors are pushed immediately; for other types the next Update writes them.
        if (animationType == AnimationType.NONE)
        {
            UpdateRendererColorsWithAlpha();
        }

        ShowAoeInfluence(true /* enable */, animationType);
    }

    private void SetupIndicator(ProtoAreaOfEffect areaOfEffect, SVObstruction obstruction, Material areaOfEffectMaterial, Material areaOfEffectOutlineMaterial)
    {
        _areaOfEffect = areaOfEffect;
        _obstruction = obstruction;

        // Set scale of parent.
        _indicatorParent.localScale = new Vector3(
            SVObstructionManager.ObstructionToIso(_areaOfEffect.GetRangeX(obstruction.isRotated) + obstruction.currentSizeX),
            0.0f,
            SVObstructionManager.ObstructionToIso(_areaOfEffect.GetRangeZ(obstruction.isRotated) + obstruction.currentSizeZ));

        _outlineColor = areaOfEffectOutlineMaterial.color;

        // If there are no outline renderers, the loop never runs and _originalColor and
        // _targetColor keep their previous values.
        for (int i = 0; i < _outlineRenderers.Length; i++)
        {
            RenderQueueOffset renderQueueOffset = _outlineRenderers[i].gameObject.AddMissingComponent<RenderQueueOffset>();
            renderQueueOffset.BaseQueue = RenderQueueOffset.RenderQueue.Transparent;

            _originalColor = areaOfEffectMaterial.color;
            _targetColor = _originalColor;
            // The target color is half as opaque as the original; for example, alpha 0.6 gives
            // 0.3.
            _targetColor.a *= 0.5f;
        }
    }

    public void UpdateOnRotate()
    {
        // The X and Z extents are swapped in place rather than recomputed from the ranges.
        _indicatorParent.localScale = new Vector3(
            _indicatorParent.localScale.z,
            0.0f,
            _indicatorParent.localScale.x);
    }

    public void StopIndicator(bool animate = true)
    {
        // animate=true goes through the CLIP path, which plays AOE_Deselect; false deactivates at
        // once.
        ShowAoeInfluence(false /* enable */, animate ? AnimationType.CLIP : AnimationType.NONE);
    }

    /// <summary>
    /// Plays the default clip, then, if selfDestructOnComplete is true, destroys the base renderer's
    /// object after the clip's length.
    /// Nothing happens if no Animation was found.
    /// </summary>
    public void PlayAnimation(bool selfDestructOnComplete = true)
    {
        if (_animation != null)
        {
            float animationTime = _animation.clip.length;
            _animation.Stop();
            _animation.Play();

            if (selfDestructOnComplete)
            {
                StartCoroutine(DelayedDestroy(animationTime));
            }
        }
    }

    private IEnumerator DelayedDestroy(float timeSecs)
    {
        yield return new WaitForSeconds(timeSecs);

        // The null check uses Unity's destroyed-object test, so a second delayed destroy does
        // nothing.
        if (_baseRenderer != null)
        {
            Destroy(_baseRenderer.gameObject);
        }
    }

    private void SetupRenderer(Material areaOfEffectStrokeColor, Renderer outlineRenderer)
    {
        outlineRenderer.sharedMaterial = areaOfEffectStrokeColor;
    }
}
