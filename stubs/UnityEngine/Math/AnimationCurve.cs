// Stand-in for UnityEngine.AnimationCurve (engine stand-in): keys joined by cubic Hermite segments; before
// the first key and after the last the curve holds the end value.
using System;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		private Keyframe[] _keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			_keys = keys != null ? (Keyframe[])keys.Clone() : new Keyframe[0];
			Array.Sort(_keys, (a, b) => a.time.CompareTo(b.time));
		}

		public AnimationCurve()
			: this(new Keyframe[0])
		{
		}

		public Keyframe[] keys
		{
			get { return (Keyframe[])_keys.Clone(); }
			set
			{
				_keys = value != null ? (Keyframe[])value.Clone() : new Keyframe[0];
				Array.Sort(_keys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public float Evaluate(float time)
		{
			if (_keys.Length == 0)
				return 0f;
			if (time <= _keys[0].time)
				return _keys[0].value;
			Keyframe last = _keys[_keys.Length - 1];
			if (time >= last.time)
				return last.value;
			int i = 0;
			while (i < _keys.Length - 2 && time >= _keys[i + 1].time)
				i++;
			Keyframe k0 = _keys[i];
			Keyframe k1 = _keys[i + 1];
			float dt = k1.time - k0.time;
			if (dt <= 0f)
				return k1.value;
			float t = (time - k0.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			// A key with an infinite tangent, which Unity evaluates as a constant step, is not
			// special-cased here and makes this sum non-finite.
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}
	}
}
