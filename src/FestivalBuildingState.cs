/*
 * Controls one visual model for a festival state; FestivalBuilding toggles it with Show and Hide.
 * Show marks the model active, re-enables the component, resets the in-animation timer and
 * prepares a setpiece animation. Update waits for the ModelReference instance, attaches VFX once,
 * steps the in-animation by hand, applies the active flag to the model and starts any pending
 * setpiece. Hide stops the setpiece and the ambient animations, and re-enables the component so
 * the next Update hides the model.
 */
using System.Collections.Generic;

using UnityEngine;

using IParticleNode = IProtoParticles<ProtoAmbientAnimation>;
using DeserializeDictionary = System.Collections.Generic.Dictionary<string, object>;

public class FestivalBuildingState : MonoBehaviour
{
    public string inAnimation;
    public string setpieceAnimation;
    public IProtoAmbientAnimations ambientAnimation;

    public GameObject vfxPrefab;
    public string vfxNodeName;

    private Transform vfxNode = null;
    private bool active;
    private ModelReference modelReference;

    /// <summary>
    /// The animation fields are assigned by the creator right after instantiation, before Start
    /// runs, so the ambient data is in place here. The ambient component is added only when there
    /// is at least one ambient animation.
    /// </summary>
    void Start()
    {
        if (modelReference == null)
        {
            modelReference = gameObject.GetComponent<ModelReference>();
        }

        if (ambientAnimation != null &&
            ambientAnimation.ambientAnimations != null &&
            ambientAnimation.ambientAnimations.Length > 0)
        {
            AmbientAnimations animations = gameObject.AddComponent<AmbientAnimations>();
            animations.SetAmbientAnimationsData(ambientAnimation);
            // Ambient animations play only while the model is shown, the city is not being
            // visited, and no setpiece is pending or still playing.
            animations.CustomActiveCondition = delegate ()
            {
                return active && !SVVisitModeManager.VisitMode &&
                        _cachedSetpieceAnimation == null &&
                        (_lastSetpieceAnimation == null || !_lastSetpieceAnimation.IsPlaying);
            };
        }
    }

    private Animation anim;
    private SetpieceAnimation _cachedSetpieceAnimation;
    private SetpieceAnimation _lastSetpieceAnimation;

    /// <summary>
    /// A value of -1, set by Show, means the in-animation must restart. Otherwise it holds the
    /// seconds already sampled.
    /// </summary>
    private float time;

    void Update()
    {
        if (modelReference == null)
        {
            return;
        }
        if (modelReference.ModelInstance == null)
        {
            return;
        }
        // The VFX is attached once. If the node is not found, the search repeats on every frame
        // while the component is enabled.
        if (vfxNode == null && !string.IsNullOrEmpty(vfxNodeName) && (vfxPrefab != null))
        {
            vfxNode = UIHelper.FindInChildren(modelReference.ModelInstance.transform, vfxNodeName);
            if (vfxNode != null) {
                GameObject instanceVfx = (GameObject)GameObject.Instantiate(vfxPrefab);
                instanceVfx.transform.parent = vfxNode;
                instanceVfx.transform.localPosition = Vector3.zero;
                instanceVfx.transform.localScale = Vector3.one;
            }

        }

        if (anim == null) {
            anim = modelReference.ModelInstance.GetComponent<Animation>();
        }

        // After the restart frame, the timer advances only while the clip's time still equals the
        // value written last frame. If the clip is ahead, the timer catches up. If the clip is
        // behind, the component disables itself. For example, a 2-second clip at about 60 fps is
        // sampled over roughly 120 frames before the component disables itself.
        if (active && anim != null && !string.IsNullOrEmpty(inAnimation))
        {
            if (time < 0.0f) {
                time = 0.0f;

                anim.Rewind(inAnimation);
                anim.Play(inAnimation);
                if (vfxNode != null) {
                    var dust_particles = GetComponentsInChildren<ParticleSystem>();

                    foreach (var p in dust_particles) {
                        if (p != null) { p.Play(); }
                    }
                }
            }
            else if (time == anim[inAnimation].time) {
                time += Time.deltaTime;

                anim[inAnimation].time = time;
                anim[inAnimation].enabled = true;
                anim.Sample();

                if (time >= anim[inAnimation].length)
                {
                    this.enabled = false;
                }
            }
            else if (time < anim[inAnimation].time) {
                time = anim[inAnimation].time;
            }
            else {
                this.enabled = false;
            }
        }
        else
        {
            // Disabling here still lets the rest of this Update run, so the model's active flag is
            // applied at least once.
            this.enabled = false;
        }

        // This line is why Hide re-enables the component: one more Update is needed to deactivate
        // the model.
        modelReference.ModelInstance.SetActive(active);

        // The setpiece starts on the first Update after Show in which the model instance exists.
        // It then moves from the pending slot to _lastSetpieceAnimation so Hide can stop it.
        if (active && _cachedSetpieceAnimation != null)
        {
            _cachedSetpieceAnimation.StartSetpieceAnimation();
            _lastSetpieceAnimation = _cachedSetpieceAnimation;
            _cachedSetpieceAnimation = null;
        }
    }

    /// <summary>
    /// A setpiece is built only when none is pending. Its completion callback stops the animation
    /// it captured.
    /// </summary>
    public void Show()
    {
        active = true;
        this.enabled = true;
        time = -1.0f;

        if (_cachedSetpieceAnimation == null && !string.IsNullOrEmpty(setpieceAnimation))
        {
            ProtoSetpieceAnimation spa = SVProtoDatabase.GetDataByTypeAndId<ProtoSetpieceAnimation>(setpieceAnimation);
            _cachedSetpieceAnimation = new SetpieceAnimation(gameObject, gameObject.transform, spa, true, true);
            SetpieceAnimation anim = _cachedSetpieceAnimation;
            _cachedSetpieceAnimation.SetpieceAnimationCompleteCallback = delegate ()
            {
                anim.StopSetpieceAnimation();
            };
        }

        AmbientAnimations animations = gameObject.GetComponent<AmbientAnimations>();
        if (animations != null)
        {
            animations.StartAll();
        }
    }

    /// <summary>
    /// Clears both setpiece slots, so a later Show builds a fresh setpiece.
    /// </summary>
    public void Hide()
    {
        if (_lastSetpieceAnimation != null)
        {
            _lastSetpieceAnimation.StopSetpieceAnimation();
            _lastSetpieceAnimation = null;
        }
        _cachedSetpieceAnimation = null;
        active = false;
        this.enabled = true;

        AmbientAnimations animations = gameObject.GetComponent<AmbientAnimations>();
        if (animations != null)
        {
            animations.StopAll();
        }
    }
}
