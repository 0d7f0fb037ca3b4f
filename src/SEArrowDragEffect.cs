/*
 * Runs a looping hint in which the shared bouncy arrow, optionally with a see-through copy of a
 * building model, fades in at a start position, slides to an end position, fades out, waits and
 * repeats. As a sequence step, OnStart resolves both positions, creates an empty follower child
 * under the owner, attaches the arrow to it and starts the tweens. The step then finishes straight
 * away, so the loop keeps running after it. The static ShowArrowDragEffect path skips the finders
 * and the ghost building and takes positions and timings directly. Looping ends when the arrow
 * raises its reset event.
 */
using UnityEngine;

public class SEArrowDragEffect : SVSequenceEffect
{
    [SerializeField]
    protected PositionFinder _startTargetFinder;
    [SerializeField]
    protected PositionFinder _endTargetFinder;
    [SerializeField]
    protected string _ghostBuildingId;
    [SerializeField, Tooltip("The direction the arrow should point")]
    protected BouncyArrow.ArrowDirection _arrowDirection;
    
    /// <summary>
    /// Used as local positions of the follower, relative to its parent; resolved by the finders in
    /// OnStart or passed into ShowArrowDragEffect.
    /// </summary>
    private Vector3 _startPosition;
    private Vector3 _endPosition;
    /// <summary>
    /// Empty child object that the tweens move; the arrow and any ghost building are attached to
    /// it, so moving it moves both.
    /// </summary>
    private GameObject _arrowFollower;
    /// <summary>
    /// Renderers of the ghost copy whose cloned materials take their alpha from the fade; null when
    /// no ghost building is shown, which FadeTweenUpdate checks before touching them.
    /// </summary>
    private MeshRenderer[] _ghostBuildingRenders;
    
    /// <summary>
    /// The sequence currently running; it is replaced each time a cycle or a wait starts, so
    /// OnArrowReset stops whichever one is active.
    /// </summary>
    private ZTween.Sequence _tweenSequence;

    [SerializeField]
    protected float _ghostBuildingAlpha;
    [SerializeField]
    protected float _fadeInDuration;
    [SerializeField]
    protected float _preDragDelayDuration;
    [SerializeField]
    protected float _dragDuration;
    [SerializeField]
    protected ZTween.Ease _dragEaseType;
    [SerializeField]
    protected float _fadeDelayDuration;
    [SerializeField]
    protected float _fadeOutDuration;
    [SerializeField]
    protected float _resetDelay;
    
    protected override void OnValidateTask()
    {
        base.OnValidateTask();

        // Checks run in order and stop at the first failure, so only one message is reported; the
        // ghost id is checked only when one is set.
        if (!_startTargetFinder.IsValid)
        {
            Fail("No valid finder specified to choose a start target for the arrow!");
        }
        else if (!_startTargetFinder.ValidateFinder())
        {
            Fail("Validation failed for start target finder!");
        }
        else if (!_endTargetFinder.IsValid)
        {
            Fail("No valid finder specified to choose an end target for the arrow!");
        }
        else if (!_endTargetFinder.ValidateFinder())
        {
            Fail("Validation failed for end target finder!");
        }
        else if (!string.IsNullOrEmpty(_ghostBuildingId) && SVProtoDatabase.GetDataByTypeAndId<IProtoPrefab>(_ghostBuildingId) == null)
        {
            Fail("Couldn't find a building with id : " + _ghostBuildingId + " to load as a ghost building!");
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
        if (!_startTargetFinder.TryGetPosition(out _startPosition))
        {
            Fail("Could not find a start target to move the arrow from!");
        }
        else if (!_endTargetFinder.TryGetPosition(out _endPosition))
        {
            Fail("Could not find an end target to move the arrow to!");
        }
        else
        {
            SetupArrowFollower(Owner.gameObject);
            if (!string.IsNullOrEmpty(_ghostBuildingId))
            {
                SetupGhostBuilding();
            }
            else
            {
                _ghostBuildingRenders = null;
            }
            // Finish is called right after the tweens start, so the step completes while the
            // animation keeps looping until the arrow is reset.
            BeginTween();
            Finish();
        }
    }

    private void SetupArrowFollower(GameObject arrowParent)
    {
        _arrowFollower = NGUITools.AddChild(arrowParent);
    }

    private void BeginTween()
    {
        // UI or world attachment is chosen by comparing the follower's layer, taken from its
        // parent by AddChild, with the current UI camera's layer, or with the named 2D UI layer
        // when no UI camera is current.
        int layer = UICamera.current != null ? UICamera.current.gameObject.layer : LayerMask.NameToLayer("2D_UI");
        if (_arrowFollower.layer == layer)
        {
            BouncyArrow.CurrentArrow.AttachToUI(_arrowFollower, null, _arrowDirection, 0f);
        }
        else
        {
            BouncyArrow.CurrentArrow.AttachToWorld(_arrowFollower, _arrowDirection, 0f);
        }
        // The arrow's own animation is stopped so it does not play while the tweens drive the
        // follower.
        BouncyArrow.CurrentArrow.Animation.Stop();

        PlayTween();
        // OnArrowReset removes this handler itself, so each BeginTween call subscribes once and is
        // cleared on the next reset.
        BouncyArrow.ArrowReset += OnArrowReset;
    }

    private void SetupGhostBuilding()
    {
        // The proto gives a prefab path; that prefab's ModelReference names the model prefab that
        // is actually instantiated as the ghost.
        var proto = SVProtoDatabase.GetDataByTypeAndId<IProtoPrefab>(_ghostBuildingId);
        var prefab = SVAssetManager.Load<GameObject>(proto.prefab);
        ModelReference modelRef = null;
        GameObject ghostBuilding = null;

        if (prefab != null) {
            modelRef = prefab.GetComponent<ModelReference>();  
        }

        if (modelRef != null)
        {
            if (modelRef.ModelPrefab == null)
            {
                Debug.LogError("missing ModelReference for " + modelRef.name);
            }
            else
            {
                ghostBuilding = GameObject.Instantiate(modelRef.ModelPrefab) as GameObject;
                ghostBuilding.name = modelRef.ModelPrefab.name;
                ghostBuilding.transform.parent = _arrowFollower.transform;

                // Zero local position and unit scale put the ghost exactly on the follower, so it
                // travels with the arrow.
                ghostBuilding.transform.localPosition = Vector3.zero;
                ghostBuilding.transform.localScale = Vector3.one;
            }
        }
        
        if (ghostBuilding != null)
        {
            ghostBuilding.transform.parent = _arrowFollower.transform;

            // Each renderer's material is cloned, switched to an unlit transparent shader, started
            // fully transparent and drawn 1000 later in the render queue; assigning the clone to
            // sharedMaterial leaves the prefab's material unchanged.
            _ghostBuildingRenders = ghostBuilding.GetComponentsInChildren<MeshRenderer>();

            Shader ghostBuildingShader = Shader.Find("CityVille/Simple/Unlit Transparent Basic");

            foreach (var render in _ghostBuildingRenders)
            {
                Material baseMaterial = render.sharedMaterial;

                Material mat = new Material(baseMaterial);
                mat.name = ghostBuilding.gameObject.name + " Temp Material";
                mat.shader = ghostBuildingShader;
                mat.mainTexture = baseMaterial.mainTexture;

                Color color;
                mat.color = color = new Color(mat.color.r, mat.color.g, mat.color.b, 0f);
                mat.renderQueue = mat.renderQueue + 1000;

                render.sharedMaterial = mat;
            }
        }
    }

    private void PlayTween()
    {
        PlayFadeInTween(null);
    }

    private void OnArrowReset()
    {
        BouncyArrow.ArrowReset -= OnArrowReset;
        _arrowFollower.SetActive(false);
        _tweenSequence.Reset();
        _tweenSequence = null;
    }

    private void PlayFadeInTween(object param)
    {
        _tweenSequence = ZTween.CreateSequence(false);

        // The previous cycle left the follower at the end position, so it is put back at the start
        // before each new cycle.
        MoveBuildingToStartPosition();

        // One cycle: fade from 0 to 1 over _fadeInDuration, then after _preDragDelayDuration move
        // to _endPosition, then after _fadeDelayDuration fade back to 0, whose completion calls
        // WaitToRestart.
        _tweenSequence.Custom(_arrowFollower, 1f, _fadeInDuration, FadeInInit, FadeTweenUpdate, ZTween.Ease.Linear, 0f, null, null);
        _tweenSequence.LocalMoveTo(_arrowFollower, _endPosition, _dragDuration, _dragEaseType, _preDragDelayDuration, null, null);
        _tweenSequence.Custom(_arrowFollower, 0f, _fadeOutDuration, FadeOutInit, FadeTweenUpdate, ZTween.Ease.Linear, _fadeDelayDuration, WaitToRestart, null);

        _tweenSequence.Start();
    }

    private void WaitToRestart(object param)
    {
        // The follower goes back to the start while it is invisible, then a fresh sequence waits
        // _resetDelay before the next fade-in; with a 1 second delay the arrow stays hidden for
        // one second between cycles.
        MoveBuildingToStartPosition();

        _tweenSequence = ZTween.CreateSequence(false);

        _tweenSequence.WaitFor(_resetDelay, PlayFadeInTween, null);

        _tweenSequence.Start();
    }

    /// <summary>
    /// Init callbacks supply the starting alpha, 0 for fade-in and 1 for fade-out, paired with the
    /// target values 1 and 0 passed to Custom.
    /// </summary>
    private object FadeInInit(GameObject go, object to)
    {
        return 0f;
    }

    private object FadeOutInit(GameObject go, object to)
    {
        return 1f;
    }

    private void FadeTweenUpdate(GameObject go, object from, object to, ZTween.EaseFunction ease, float ratio)
    {
        // For a linear fade-in at ratio 0.25, alpha is 0.25 on the arrow container and 0.25 times
        // _ghostBuildingAlpha on each ghost material.
        float alpha = ease((float) from, (float) to, ratio);
        BouncyArrow.CurrentArrow.ArrowContainer.alpha = alpha;

        if (_ghostBuildingRenders != null)
        {
            Color color;
            foreach (var render in _ghostBuildingRenders)
            {
                Material mat = render.sharedMaterial;
                color = mat.color;
                mat.color = new Color(color.r, mat.color.g, mat.color.b, alpha * _ghostBuildingAlpha);
            }
        }
    }
    
    private void MoveBuildingToStartPosition()
    {
        _arrowFollower.transform.localPosition = _startPosition;
    }

    /// <summary>
    /// Copies direction and timings from an existing effect instance, but not its finders or ghost
    /// building id.
    /// </summary>
    public static GameObject ShowArrowDragEffect(GameObject arrowParent, Vector3 startPosition, Vector3 endPosition, SEArrowDragEffect effectData)
    {
        return SEArrowDragEffect.ShowArrowDragEffect(arrowParent, startPosition, endPosition, effectData._arrowDirection,
            effectData._fadeInDuration, effectData._preDragDelayDuration, effectData._dragDuration, effectData._dragEaseType,
            effectData._fadeDelayDuration, effectData._fadeOutDuration, effectData._resetDelay);
    }

    public static GameObject ShowArrowDragEffect(GameObject arrowParent, Vector3 startPosition, Vector3 endPosition, BouncyArrow.ArrowDirection arrowDirection, float fadeInDuration, float preDragDelayDuration, float dragDuration, ZTween.Ease dragEaseType, float fadeDelayDuration, float fadeOutDuration, float resetDelay)
    {
        // Adds a new effect component and sets its fields directly, bypassing OnStart and the
        // finders; with no ghost set up, only the arrow fades and moves.
        var effect = arrowParent.AddComponent<SEArrowDragEffect>();

        effect.SetupArrowFollower(arrowParent);

        effect._startPosition = startPosition;
        effect._endPosition = endPosition;
        effect._arrowDirection = arrowDirection;
        effect._fadeInDuration = fadeInDuration;
        effect._preDragDelayDuration = preDragDelayDuration;
        effect._dragDuration = dragDuration;
        effect._dragEaseType = dragEaseType;
        effect._fadeDelayDuration = fadeDelayDuration;
        effect._fadeOutDuration = fadeOutDuration;
        effect._resetDelay = resetDelay;

        effect.BeginTween();

        // The caller gets the follower object that carries the arrow.
        return effect._arrowFollower;
    }
}
