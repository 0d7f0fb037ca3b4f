using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's tween helper. Tweens are put in sequences (each step starts when the one before it
/// ends) and groups (all items run side by side). A sequence or group made by CreateSequence,
/// CreateGroup or the static shortcuts is advanced every frame by Time.deltaTime through the one
/// ZTween component (CityMobileStartup adds it; it is made on first use when nothing has). A step's
/// start value is read when the step begins, after its delay, not when it is queued. Callbacks run
/// even if the target has been destroyed meanwhile; only the built-in property writes skip a
/// destroyed target.
/// </summary>
public class ZTween : MonoBehaviour
{
	public enum Ease
	{
		Linear,
		EaseInQuad,
		EaseOutQuad,
		EaseInOutQuad,
		EaseInCubic,
		EaseOutCubic,
		EaseInOutCubic,
		EaseOutCirc,
		EaseOutBack
	}

	/// <summary>
	/// Value between start and end at the time ratio (0..1), shaped by the tween's curve.
	/// </summary>
	public delegate float EaseFunction(float start, float end, float ratio);

	public delegate void OnTweenEnd(object data);

	/// <summary>
	/// Returns the value a custom tween starts from; called when the step begins.
	/// </summary>
	public delegate object CustomInit(GameObject go, object to);

	/// <summary>
	/// Applies a custom tween at the linear time ratio; ease shapes a float between from and to.
	/// </summary>
	public delegate void CustomUpdate(GameObject go, object from, object to, EaseFunction ease, float ratio);

	private static ZTween _instance;
	private static readonly List<Runner> _running = new List<Runner>();

	/// <summary>
	/// What sequences and groups both accept. Each call adds one step (to a sequence) or one
	/// parallel item (to a group).
	/// </summary>
	public interface SequenceGroupInterface
	{
		void WaitFor(float delay, OnTweenEnd onEnd = null, object data = null);
		void Custom(GameObject target, object to, float duration, CustomInit init, CustomUpdate update, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null);
		void FadeTo(GameObject target, float alpha, float duration, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null);
		void ScaleTo(GameObject target, Vector3 scale, float duration, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null);
		void MoveTo(GameObject target, Vector3 position, float duration, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null);
		void LocalMoveTo(GameObject target, Vector3 position, float duration, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null);
		void LocalMoveToX(GameObject target, Vector3 position, float duration, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null);
		void LocalMoveToY(GameObject target, Vector3 position, float duration, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null);
		void PathTo(GameObject target, Vector3[] path, float duration, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null);
		void LocalPathTo(GameObject target, Vector3[] path, float duration, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null);
	}

	/// <summary>
	/// Something that advances with time. Advance returns the time left over once it has
	/// finished, or a negative number while it still runs.
	/// </summary>
	public abstract class Step
	{
		internal abstract float Advance(float dt);
	}

	/// <summary>
	/// One timed change: waits its delay, reads its start on the first frame after, applies the
	/// eased value until the duration has passed, then calls onEnd with data.
	/// </summary>
	private class TweenStep : Step
	{
		public float delay;
		public float duration;
		public Ease ease;
		public Action begin;
		public Action<float> apply;
		public OnTweenEnd onEnd;
		public object data;
		private float _elapsed;
		private bool _begun;

		internal override float Advance(float dt)
		{
			if (delay > 0f)
			{
				if (dt < delay)
				{
					delay -= dt;
					return -1f;
				}
				dt -= delay;
				delay = 0f;
			}
			if (!_begun)
			{
				_begun = true;
				if (begin != null)
				{
					begin();
				}
			}
			_elapsed += dt;
			float leftover = -1f;
			float ratio = 1f;
			if (duration > 0f && _elapsed < duration)
			{
				ratio = _elapsed / duration;
			}
			else
			{
				leftover = duration > 0f ? _elapsed - duration : dt;
			}
			if (apply != null)
			{
				apply(ratio);
			}
			if (leftover >= 0f && onEnd != null)
			{
				onEnd(data);
			}
			return leftover;
		}
	}

	/// <summary>
	/// A sequence or a group, top-level or nested.
	/// </summary>
	public abstract class Runner : Step, SequenceGroupInterface
	{
		private protected readonly List<Step> _steps = new List<Step>();
		private readonly bool _topLevel;
		private bool _autoStart;
		private bool _started;

		internal Runner(bool topLevel, bool autoStart)
		{
			_topLevel = topLevel;
			_autoStart = autoStart;
		}

		/// <summary>
		/// True while it has steps left and has been started.
		/// </summary>
		public bool IsRunning()
		{
			return _started && _steps.Count > 0;
		}

		/// <summary>
		/// Starts a sequence or group made without autoStart.
		/// </summary>
		public void Start()
		{
			_autoStart = true;
			Schedule();
		}

		/// <summary>
		/// Stops it where it is and drops every step not yet finished; nothing of them is called.
		/// Steps added afterwards run again if it auto-starts.
		/// </summary>
		public void Reset()
		{
			_steps.Clear();
			_started = false;
			_running.Remove(this);
		}

		private protected void Add(Step step)
		{
			_steps.Add(step);
			Schedule();
		}

		private void Schedule()
		{
			if (_topLevel && _autoStart && !_running.Contains(this))
			{
				_started = true;
				EnsureDriver();
				_running.Add(this);
			}
			else if (!_topLevel)
			{
				_started = true;
			}
		}

		internal bool HasSteps
		{
			get { return _steps.Count > 0; }
		}

		internal float Tick(float dt)
		{
			return Advance(dt);
		}

		private TweenStep Tween(GameObject target, float duration, Ease ease, float delay, OnTweenEnd onEnd, object data)
		{
			TweenStep step = new TweenStep();
			step.duration = duration;
			step.ease = ease;
			step.delay = delay;
			step.onEnd = onEnd;
			step.data = data;
			return step;
		}

		public void WaitFor(float delay, OnTweenEnd onEnd = null, object data = null)
		{
			Add(Tween(null, 0f, Ease.Linear, delay, onEnd, data));
		}

		public void Custom(GameObject target, object to, float duration, CustomInit init, CustomUpdate update, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null)
		{
			TweenStep step = Tween(target, duration, ease, delay, onEnd, data);
			object from = null;
			EaseFunction function = GetEaseFunction(ease);
			step.begin = () => { from = init != null ? init(target, to) : null; };
			step.apply = ratio =>
			{
				if (update != null)
				{
					update(target, from, to, function, ratio);
				}
			};
			Add(step);
		}

		public void FadeTo(GameObject target, float alpha, float duration, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null)
		{
			TweenStep step = Tween(target, duration, ease, delay, onEnd, data);
			float from = 0f;
			EaseFunction function = GetEaseFunction(ease);
			step.begin = () => { from = GetAlpha(target); };
			step.apply = ratio => SetAlpha(target, function(from, alpha, ratio));
			Add(step);
		}

		public void ScaleTo(GameObject target, Vector3 scale, float duration, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null)
		{
			AddVectorStep(target, duration, ease, delay, onEnd, data,
				() => target.transform.localScale, v => target.transform.localScale = v, scale);
		}

		public void MoveTo(GameObject target, Vector3 position, float duration, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null)
		{
			AddVectorStep(target, duration, ease, delay, onEnd, data,
				() => target.transform.position, v => target.transform.position = v, position);
		}

		public void LocalMoveTo(GameObject target, Vector3 position, float duration, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null)
		{
			AddVectorStep(target, duration, ease, delay, onEnd, data,
				() => target.transform.localPosition, v => target.transform.localPosition = v, position);
		}

		/// <summary>
		/// Moves only along local x, to position.x.
		/// </summary>
		public void LocalMoveToX(GameObject target, Vector3 position, float duration, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null)
		{
			float x = position.x;
			TweenStep step = Tween(target, duration, ease, delay, onEnd, data);
			float from = 0f;
			EaseFunction function = GetEaseFunction(ease);
			step.begin = () => { if (target != null) from = target.transform.localPosition.x; };
			step.apply = ratio =>
			{
				if (target != null)
				{
					Vector3 p = target.transform.localPosition;
					p.x = function(from, x, ratio);
					target.transform.localPosition = p;
				}
			};
			Add(step);
		}

		/// <summary>
		/// Moves only along local y, to position.y.
		/// </summary>
		public void LocalMoveToY(GameObject target, Vector3 position, float duration, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null)
		{
			float y = position.y;
			TweenStep step = Tween(target, duration, ease, delay, onEnd, data);
			float from = 0f;
			EaseFunction function = GetEaseFunction(ease);
			step.begin = () => { if (target != null) from = target.transform.localPosition.y; };
			step.apply = ratio =>
			{
				if (target != null)
				{
					Vector3 p = target.transform.localPosition;
					p.y = function(from, y, ratio);
					target.transform.localPosition = p;
				}
			};
			Add(step);
		}

		/// <summary>
		/// Moves along the path's nodes in world space; the eased ratio runs over the whole path,
		/// each leg getting a share of it in proportion to its length.
		/// </summary>
		public void PathTo(GameObject target, Vector3[] path, float duration, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null)
		{
			AddPathStep(target, path, false, duration, ease, delay, onEnd, data);
		}

		/// <summary>
		/// As PathTo, in the target's parent space.
		/// </summary>
		public void LocalPathTo(GameObject target, Vector3[] path, float duration, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null)
		{
			AddPathStep(target, path, true, duration, ease, delay, onEnd, data);
		}

		private void AddVectorStep(GameObject target, float duration, Ease ease, float delay, OnTweenEnd onEnd, object data,
			Func<Vector3> get, Action<Vector3> set, Vector3 to)
		{
			TweenStep step = Tween(target, duration, ease, delay, onEnd, data);
			Vector3 from = Vector3.zero;
			EaseFunction function = GetEaseFunction(ease);
			step.begin = () => { if (target != null) from = get(); };
			step.apply = ratio =>
			{
				if (target != null)
				{
					set(new Vector3(function(from.x, to.x, ratio), function(from.y, to.y, ratio), function(from.z, to.z, ratio)));
				}
			};
			Add(step);
		}

		private void AddPathStep(GameObject target, Vector3[] path, bool local, float duration, Ease ease, float delay, OnTweenEnd onEnd, object data)
		{
			TweenStep step = Tween(target, duration, ease, delay, onEnd, data);
			EaseFunction function = GetEaseFunction(ease);
			step.apply = ratio =>
			{
				if (target == null || path == null || path.Length == 0)
				{
					return;
				}
				Vector3 point = PointOnPath(path, function(0f, 1f, ratio));
				if (local)
				{
					target.transform.localPosition = point;
				}
				else
				{
					target.transform.position = point;
				}
			};
			Add(step);
		}
	}

	/// <summary>
	/// Steps run one after the other.
	/// </summary>
	public class Sequence : Runner
	{
		internal Sequence(bool topLevel, bool autoStart) : base(topLevel, autoStart)
		{
		}

		/// <summary>
		/// Adds a group as the next step; its items run together and the step after it waits
		/// for all of them.
		/// </summary>
		public Group AddGroup()
		{
			Group group = new Group(false, true);
			Add(group);
			return group;
		}

		internal override float Advance(float dt)
		{
			while (_steps.Count > 0)
			{
				Step current = _steps[0];
				float leftover = current.Advance(dt);
				if (leftover < 0f)
				{
					return -1f;
				}
				// A callback may have reset this sequence and queued new steps.
				if (_steps.Count > 0 && _steps[0] == current)
				{
					_steps.RemoveAt(0);
				}
				dt = leftover;
			}
			return dt;
		}
	}

	/// <summary>
	/// Items run side by side; it ends when the last of them ends.
	/// </summary>
	public class Group : Runner
	{
		internal Group(bool topLevel, bool autoStart) : base(topLevel, autoStart)
		{
		}

		/// <summary>
		/// Adds a sequence that runs beside the group's other items.
		/// </summary>
		public Sequence AddSequence()
		{
			Sequence sequence = new Sequence(false, true);
			Add(sequence);
			return sequence;
		}

		internal override float Advance(float dt)
		{
			float minLeftover = dt;
			foreach (Step step in _steps.ToArray())
			{
				if (!_steps.Contains(step))
				{
					continue;
				}
				float leftover = step.Advance(dt);
				if (leftover < 0f)
				{
					minLeftover = -1f;
				}
				else
				{
					_steps.Remove(step);
					if (minLeftover >= 0f)
					{
						minLeftover = Mathf.Min(minLeftover, leftover);
					}
				}
			}
			return _steps.Count == 0 ? Mathf.Max(minLeftover, 0f) : -1f;
		}
	}

	private void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
		}
	}

	/// <summary>
	/// The running tweens go with the driver that runs them.
	/// </summary>
	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
			_running.Clear();
		}
	}

	private void Update()
	{
		if (_instance != this)
		{
			return;
		}
		float dt = Time.deltaTime;
		foreach (Runner runner in _running.ToArray())
		{
			if (!_running.Contains(runner))
			{
				continue;
			}
			float leftover;
			try
			{
				leftover = runner.Tick(dt);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				leftover = 0f;
			}
			if (leftover >= 0f && !runner.HasSteps)
			{
				_running.Remove(runner);
			}
		}
	}

	private static void EnsureDriver()
	{
		if (_instance == null)
		{
			_instance = FindObjectOfType<ZTween>();
			if (_instance == null)
			{
				GameObject driver = new GameObject("ZTween");
				DontDestroyOnLoad(driver);
				_instance = driver.AddComponent<ZTween>();
			}
		}
	}

	public static Sequence CreateSequence(bool autoStart = true)
	{
		return new Sequence(true, autoStart);
	}

	public static Group CreateGroup(bool autoStart = true)
	{
		return new Group(true, autoStart);
	}

	public static Sequence WaitFor(float delay, OnTweenEnd onEnd = null, object data = null)
	{
		Sequence sequence = CreateSequence();
		sequence.WaitFor(delay, onEnd, data);
		return sequence;
	}

	public static Sequence Custom(GameObject target, object to, float duration, CustomInit init, CustomUpdate update, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null)
	{
		Sequence sequence = CreateSequence();
		sequence.Custom(target, to, duration, init, update, ease, delay, onEnd, data);
		return sequence;
	}

	public static Sequence FadeTo(GameObject target, float alpha, float duration, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null)
	{
		Sequence sequence = CreateSequence();
		sequence.FadeTo(target, alpha, duration, ease, delay, onEnd, data);
		return sequence;
	}

	public static Sequence ScaleTo(GameObject target, Vector3 scale, float duration, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null)
	{
		Sequence sequence = CreateSequence();
		sequence.ScaleTo(target, scale, duration, ease, delay, onEnd, data);
		return sequence;
	}

	public static Sequence LocalMoveTo(GameObject target, Vector3 position, float duration, Ease ease = Ease.Linear, float delay = 0f, OnTweenEnd onEnd = null, object data = null)
	{
		Sequence sequence = CreateSequence();
		sequence.LocalMoveTo(target, position, duration, ease, delay, onEnd, data);
		return sequence;
	}

	/// <summary>
	/// Alpha of the object's NGUI rect (widget or panel); 1 when it has none.
	/// </summary>
	private static float GetAlpha(GameObject target)
	{
		if (target == null)
		{
			return 0f;
		}
		UIRect rect = target.GetComponent<UIRect>();
		return rect != null ? rect.alpha : 1f;
	}

	private static void SetAlpha(GameObject target, float alpha)
	{
		if (target == null)
		{
			return;
		}
		UIRect rect = target.GetComponent<UIRect>();
		if (rect != null)
		{
			rect.alpha = alpha;
		}
	}

	private static Vector3 PointOnPath(Vector3[] path, float t)
	{
		if (path.Length == 1 || t <= 0f)
		{
			return path[0];
		}
		if (t >= 1f)
		{
			return path[path.Length - 1];
		}
		float total = 0f;
		for (int i = 1; i < path.Length; i++)
		{
			total += Vector3.Distance(path[i - 1], path[i]);
		}
		if (total <= 0f)
		{
			return path[path.Length - 1];
		}
		float along = t * total;
		for (int i = 1; i < path.Length; i++)
		{
			float leg = Vector3.Distance(path[i - 1], path[i]);
			if (along <= leg && leg > 0f)
			{
				return Vector3.Lerp(path[i - 1], path[i], along / leg);
			}
			along -= leg;
		}
		return path[path.Length - 1];
	}

	/// <summary>
	/// The curve function for an ease.
	/// </summary>
	public static EaseFunction GetEaseFunction(Ease ease)
	{
		switch (ease)
		{
			case Ease.EaseInQuad:
				return (s, e, t) => s + (e - s) * t * t;
			case Ease.EaseOutQuad:
				return (s, e, t) => s + (e - s) * t * (2f - t);
			case Ease.EaseInOutQuad:
				return (s, e, t) => s + (e - s) * (t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t));
			case Ease.EaseInCubic:
				return (s, e, t) => s + (e - s) * t * t * t;
			case Ease.EaseOutCubic:
				return (s, e, t) => s + (e - s) * (1f - (1f - t) * (1f - t) * (1f - t));
			case Ease.EaseInOutCubic:
				return (s, e, t) => s + (e - s) * (t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t));
			case Ease.EaseOutCirc:
				return (s, e, t) => s + (e - s) * Mathf.Sqrt(1f - (1f - t) * (1f - t));
			case Ease.EaseOutBack:
				return (s, e, t) =>
				{
					const float overshoot = 1.70158f;
					float u = t - 1f;
					return s + (e - s) * (u * u * ((overshoot + 1f) * u + overshoot) + 1f);
				};
			default:
				return (s, e, t) => s + (e - s) * t;
		}
	}
}
