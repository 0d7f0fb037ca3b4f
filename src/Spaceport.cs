/*
 * Drives a set of particle effects from the progress of a take-off animation found on this object
 * or its nearest ancestor. Each frame it reads that clip's state and turns each effect on or off
 * by whether the clip is playing and where its normalized time stands against two thresholds.
 */
using UnityEngine;

// Spaceport
// handles the effects for the first shipping BM when a rocket "docks"
public class Spaceport : MonoBehaviour 
{
    public string takeOffAnimation;
    public float rumbleThresh;
    public float takeOffThresh;
    public ParticleSystem PrelaunchVfx;
    public ParticleSystem RumbleVfx;
    public ParticleSystem TakeOffVfx;
    public ParticleSystem TakeOffTailVfx;
    public ParticleSystem LightsVfx;

    Animation _anim;
    bool _rumblePlayed = false;

    public void Start()
    {
		Transform parent = this.transform;
		// The search stops at the first object, starting with this one, that has an Animation;
		// parent then holds that object's parent, which is where the lights' holder is moved.
		while (parent!=null && _anim==null )
		{
			_anim = parent.gameObject.GetComponent<Animation>();	
			parent = parent.parent;
		}

        // Lights vfx are detected as a child of the prop, however the entire prop is flipped, which messes up the emission. Reparent them somewhere else.
        if( LightsVfx!=null )
        {
            Transform lightsHoldingTransform = LightsVfx.transform.parent;
            lightsHoldingTransform.parent = parent;
            lightsHoldingTransform.localPosition = Vector3.zero;
        }
    }

    public void Update()
    {
        bool pre = false;
        bool on = false;
        bool rumble = false;
        bool idle = false;

        if (_anim != null && !string.IsNullOrEmpty(takeOffAnimation))
        {
            AnimationState state = _anim[takeOffAnimation];
            if (state != null)
            {
                pre = !_anim.IsPlaying(takeOffAnimation);
                rumble = state.normalizedTime > rumbleThresh;
                on = state.normalizedTime > takeOffThresh;
                // With rumbleThresh 0.3 and takeOffThresh 0.6, a time of 0.45 sets rumble but not
                // on. idle needs the clip stopped with neither threshold passed.
                idle = !_anim.IsPlaying(takeOffAnimation) && !rumble && !on;
            }
        }

        if (PrelaunchVfx != null)
        {
            Unity52to53.ParticleSystem.SetEmissionEnabled(PrelaunchVfx, pre);
        }

        if (RumbleVfx != null && !_rumblePlayed)
        {
            if (rumble)
            {
                // The rumble burst fires only once per component, emitting the emission rate
                // rounded to whole particles, so a rate of 20.4 gives 20.
                _rumblePlayed = true;
                RumbleVfx.Emit(Mathf.RoundToInt(Unity52to53.ParticleSystem.GetEmissionRate(RumbleVfx)));
            }
        }

        if (TakeOffVfx != null)
        {
            Unity52to53.ParticleSystem.SetEmissionEnabled(TakeOffVfx, on );
        }

        if (TakeOffTailVfx != null)
        {
            Unity52to53.ParticleSystem.SetEmissionEnabled(TakeOffTailVfx, on );
        }

        if (LightsVfx != null)
        {
            Unity52to53.ParticleSystem.SetEmissionEnabled(LightsVfx, idle );
        }
    }
}
