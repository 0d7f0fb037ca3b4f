using System;
using UnityEngine;

/// <summary>
/// One tween set up on a UI object: moves, scales or fades the target (this object unless set)
/// from one value to another over duration seconds after delay, optionally looping back and forth
/// until killed. With relative set, the values are offsets from the target's own values, recorded
/// on Awake (and again by ReRecordDefaultValues).
/// </summary>
public class UISimpleTweener : MonoBehaviour
{
	public enum TweenProperty
	{
		LocalPosition,
		LocalScale,
		Alpha
	}

	public GameObject target;
	public TweenProperty property = TweenProperty.LocalScale;
	public Vector3 from = Vector3.zero;
	public Vector3 to = Vector3.one;
	public bool relative;
	public float duration = 0.3f;
	public float delay;
	public ZTween.Ease ease = ZTween.Ease.Linear;
	public bool loop;

	private Vector3 _defaultValue;
	private bool _defaultsRecorded;
	private ZTween.Sequence _sequence;

	/// <summary>
	/// Seconds from DoTween to the end (for a loop, to the end of its first run).
	/// </summary>
	public float TotalSeconds
	{
		get { return delay + duration; }
	}

	public bool IsTweening
	{
		get { return _sequence != null && _sequence.IsRunning(); }
	}

	private GameObject Target
	{
		get { return target != null ? target : gameObject; }
	}

	private void Awake()
	{
		RecordDefaults();
	}

	private void RecordDefaults()
	{
		_defaultValue = GetValue();
		_defaultsRecorded = true;
	}

	/// <summary>
	/// Takes the target's current values as the ones relative tweens start from.
	/// </summary>
	public void ReRecordDefaultValues()
	{
		RecordDefaults();
	}

	/// <summary>
	/// Puts the target at the start value.
	/// </summary>
	public void SetupTween()
	{
		SetValue(Resolve(from));
	}

	/// <summary>
	/// Puts the target at the end value.
	/// </summary>
	public void SetToEndState()
	{
		KillTween();
		SetValue(Resolve(to));
	}

	/// <summary>
	/// Runs the tween; onComplete is called when it ends (a loop ends only when killed, and then
	/// without the call). With fromStart the target first jumps to the start value; otherwise it
	/// moves from where it is.
	/// </summary>
	public ZTween.Sequence DoTween(Action onComplete = null, bool fromStart = true)
	{
		KillTween();
		if (fromStart)
		{
			SetupTween();
		}
		_sequence = ZTween.CreateSequence();
		AddRun(_sequence, Resolve(to), delay, onComplete);
		return _sequence;
	}

	private void AddRun(ZTween.Sequence sequence, Vector3 end, float wait, Action onComplete)
	{
		sequence.Custom(Target, end, duration,
			(go, goal) => GetValue(),
			(go, start, goal, easeFunction, ratio) =>
			{
				Vector3 a = (Vector3)start;
				Vector3 b = (Vector3)goal;
				SetValue(new Vector3(easeFunction(a.x, b.x, ratio), easeFunction(a.y, b.y, ratio), easeFunction(a.z, b.z, ratio)));
			},
			ease, wait,
			data =>
			{
				if (loop && sequence == _sequence)
				{
					Vector3 next = end == Resolve(to) ? Resolve(from) : Resolve(to);
					AddRun(sequence, next, 0f, onComplete);
				}
				else if (onComplete != null)
				{
					onComplete();
				}
			});
	}

	public void KillTween()
	{
		if (_sequence != null)
		{
			ZTween.Sequence sequence = _sequence;
			_sequence = null;
			sequence.Reset();
		}
	}

	private void OnDestroy()
	{
		KillTween();
	}

	private Vector3 Resolve(Vector3 value)
	{
		if (!relative)
		{
			return value;
		}
		if (!_defaultsRecorded)
		{
			RecordDefaults();
		}
		return _defaultValue + value;
	}

	private Vector3 GetValue()
	{
		GameObject go = Target;
		if (go == null)
		{
			return Vector3.zero;
		}
		switch (property)
		{
			case TweenProperty.LocalPosition:
				return go.transform.localPosition;
			case TweenProperty.Alpha:
				UIRect rect = go.GetComponent<UIRect>();
				return new Vector3(rect != null ? rect.alpha : 1f, 0f, 0f);
			default:
				return go.transform.localScale;
		}
	}

	private void SetValue(Vector3 value)
	{
		GameObject go = Target;
		if (go == null)
		{
			return;
		}
		switch (property)
		{
			case TweenProperty.LocalPosition:
				go.transform.localPosition = value;
				break;
			case TweenProperty.Alpha:
				UIRect rect = go.GetComponent<UIRect>();
				if (rect != null)
				{
					rect.alpha = value.x;
				}
				break;
			default:
				go.transform.localScale = value;
				break;
		}
	}
}
