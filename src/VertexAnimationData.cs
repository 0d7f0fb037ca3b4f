using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One vertex animation a building's shader plays (a squish, a lift, a drop, a rotation skew, the
/// area-of-effect vortex bend). It names the effect materials the renderers take while it plays and
/// the shader values it drives: each track gives a material value over the animation's normalized
/// time, scaled by an amplitude, mirrored when the play is inverted and, for offsets, by the height
/// of the object it plays on. The vortex bend is driven from outside
/// (AreaOfEffectVertexAnimationView) through its force, speeds and curves.
/// </summary>
[Serializable]
public class VertexAnimationData
{
	/// <summary>
	/// One shader value over the animation.
	/// </summary>
	[Serializable]
	public class PropertyTrack
	{
		public string property;
		public AnimationCurve curve;
		public float amplitude = 1f;
		// Mirrored (negated) when the play is inverted.
		public bool invertible;
		// Multiplied by the height of the animated object (offsets in world units).
		public bool scaleByHeight;

		public PropertyTrack(string property, AnimationCurve curve, float amplitude, bool invertible, bool scaleByHeight)
		{
			this.property = property;
			this.curve = curve;
			this.amplitude = amplitude;
			this.invertible = invertible;
			this.scaleByHeight = scaleByHeight;
		}
	}

	[SerializeField] private VertexAnimationName _animationName;
	[SerializeField] private float _lengthSeconds;
	[SerializeField] private PropertyTrack[] _tracks = new PropertyTrack[0];
	[SerializeField] private RuntimeMaterialLibrary.MaterialEffect[] _shaders = new RuntimeMaterialLibrary.MaterialEffect[]
	{
		RuntimeMaterialLibrary.MaterialEffect.SQUISH_ANIM,
		RuntimeMaterialLibrary.MaterialEffect.SQUISH_ANIM_TRANS,
		RuntimeMaterialLibrary.MaterialEffect.SQUISH_ANIM
	};
	[SerializeField] private RuntimeMaterialLibrary.MaterialEffect[] _pulsingShaders = new RuntimeMaterialLibrary.MaterialEffect[]
	{
		RuntimeMaterialLibrary.MaterialEffect.PULSE_SELECTED,
		RuntimeMaterialLibrary.MaterialEffect.SQUISH_ANIM_TRANS,
		RuntimeMaterialLibrary.MaterialEffect.PULSE_SELECTED
	};

	// The vortex bend (area-of-effect targets leaning towards a source).
	[SerializeField] private float _force;
	[SerializeField] private float _bendSpeed = 1f;
	[SerializeField] private float _unbendSpeed = 1f;
	[SerializeField] private float _rotateSpeed = 1f;
	[SerializeField] private AnimationCurve _bendCurve;
	[SerializeField] private AnimationCurve _unbendCurve;
	[SerializeField] private float _pingPongCurveKey;
	[SerializeField] private float _bobSpeed = 1f;

	public VertexAnimationData(VertexAnimationName animationName, float lengthSeconds, params PropertyTrack[] tracks)
	{
		_animationName = animationName;
		_lengthSeconds = lengthSeconds;
		_tracks = tracks ?? new PropertyTrack[0];
	}

	/// <summary>
	/// Makes this the vortex bend: the largest force, how fast the force rises and falls and the
	/// lean turns, the curves the force follows, where the bob turns back and how fast it bobs.
	/// </summary>
	public VertexAnimationData SetVortex(float force, float bendSpeed, float unbendSpeed, float rotateSpeed,
		AnimationCurve bendCurve, AnimationCurve unbendCurve, float pingPongCurveKey, float bobSpeed)
	{
		_force = force;
		_bendSpeed = bendSpeed;
		_unbendSpeed = unbendSpeed;
		_rotateSpeed = rotateSpeed;
		_bendCurve = bendCurve;
		_unbendCurve = unbendCurve;
		_pingPongCurveKey = pingPongCurveKey;
		_bobSpeed = bobSpeed;
		return this;
	}

	public VertexAnimationName AnimationName
	{
		get { return _animationName; }
	}

	public float LengthSeconds
	{
		get { return _lengthSeconds; }
	}

	/// <summary>
	/// The effects (opaque, transparent, vertex-coloured) the renderers take while it plays.
	/// </summary>
	public RuntimeMaterialLibrary.MaterialEffect[] GetShaders()
	{
		return _shaders;
	}

	/// <summary>
	/// The effects while it plays on a selected, pulsing object.
	/// </summary>
	public RuntimeMaterialLibrary.MaterialEffect[] GetPulsingShaders()
	{
		return _pulsingShaders;
	}

	/// <summary>
	/// The caller's play settings, copied, with the size of the object it plays on.
	/// </summary>
	public VertexAnimationDataParams PrepAnimationParams(VertexAnimationDataParams parameters, float maxWidth, float maxHeight)
	{
		VertexAnimationDataParams prepared = parameters != null ? parameters.Clone() : new VertexAnimationDataParams();
		prepared.maxWidth = maxWidth;
		prepared.maxHeight = maxHeight;
		return prepared;
	}

	/// <summary>
	/// The values set when a play starts: every track at rest.
	/// </summary>
	public KeyValuePair<string, float>[] GetPrepMaterialProperties()
	{
		KeyValuePair<string, float>[] values = new KeyValuePair<string, float>[_tracks.Length];
		for (int i = 0; i < _tracks.Length; i++)
		{
			values[i] = new KeyValuePair<string, float>(_tracks[i].property, 0f);
		}
		return values;
	}

	/// <summary>
	/// Every track's value at that many seconds into the play.
	/// </summary>
	public KeyValuePair<string, float>[] GetMaterialPropertiesAtTime(float time, VertexAnimationDataParams parameters)
	{
		float t = _lengthSeconds > 0f ? Mathf.Clamp01(time / _lengthSeconds) : 1f;
		KeyValuePair<string, float>[] values = new KeyValuePair<string, float>[_tracks.Length];
		for (int i = 0; i < _tracks.Length; i++)
		{
			PropertyTrack track = _tracks[i];
			float value = (track.curve != null ? track.curve.Evaluate(t) : 0f) * track.amplitude;
			if (parameters != null)
			{
				if (track.invertible && parameters.invertAnimation)
				{
					value = -value;
				}
				if (track.scaleByHeight)
				{
					value *= parameters.maxHeight;
				}
			}
			values[i] = new KeyValuePair<string, float>(track.property, value);
		}
		return values;
	}

	public float GetForce()
	{
		return _force;
	}

	public float GetBendSpeed()
	{
		return _bendSpeed;
	}

	public float GetUnbendSpeed()
	{
		return _unbendSpeed;
	}

	public float GetRotateSpeed()
	{
		return _rotateSpeed;
	}

	public float GetBendCurveAtNormalizedTime(float normalizedTime)
	{
		return _bendCurve != null ? _bendCurve.Evaluate(Mathf.Clamp01(normalizedTime)) : Mathf.Clamp01(normalizedTime);
	}

	public float GetUnbendCurveAtNormalizedTime(float normalizedTime)
	{
		return _unbendCurve != null ? _unbendCurve.Evaluate(Mathf.Clamp01(normalizedTime)) : Mathf.Clamp01(normalizedTime);
	}

	public float GetPingPongCurveKey()
	{
		return _pingPongCurveKey;
	}

	public float GetBobSpeed()
	{
		return _bobSpeed;
	}
}
