/*
 * Drives a legacy Animation component. Setup registers each listed clip on the target and plays
 * the Animations array once, in order. Afterwards, Update starts a weighted-random idle clip each
 * time the previous clip's length has passed. OnEnable queues the main sequence only while
 * _running is false, and OnDisable clears that flag, so re-enabling replays the sequence.
 * _nextTime is the shared clock: each queued clip extends it by the clip's length.
 */
using UnityEngine;

public class QueueAnimation : MonoBehaviour
{
	[System.Serializable]
	public struct IdleAnimation
	{
		public AnimationClip	clip;
		public float		weight;
	}
	
	[SerializeField]
	public Animation		Target;
	[SerializeField]
	public AnimationClip[]	Animations;
	[SerializeField]
	public IdleAnimation[]	IdleAnimations;
	
	private bool			_running = false;
	private float			_nextTime;
	private float			_totalWeight = 0.0f;
	
	void Start()
	{
		Setup();
	}

	public void Setup()
	{
		if (Target == null)
		   	Target = gameObject.GetComponent<Animation>();
		if (Target == null)
		{
		    enabled = false;
			return;
		}

		if (Animations != null)
		{
			foreach (AnimationClip clip in Animations)
			{
				if (Target[clip.name] == null)
					Target.AddClip(clip, clip.name);
			}
		}
		
		_totalWeight = 0.0f;
		if (IdleAnimations != null)
		{
			foreach (IdleAnimation idle in IdleAnimations)
			{
				if (Target[idle.clip.name] == null)
					Target.AddClip(idle.clip, idle.clip.name);
				_totalWeight += idle.weight;
			}
		
			// If every weight is zero, each idle clip gets weight 1, so the pick in Update is
			// uniform. An empty array leaves the total at 0.
			if (_totalWeight == 0.0f)
			{
				float weight = 1.0f;
				for (int i = 0; i < IdleAnimations.Length; ++i)
				{
					IdleAnimations[i].weight = weight;
					_totalWeight += weight;
				}
			}
		}


		_running = false;
		if (!enabled)
		{
			enabled = true;
		}
		// _running was just cleared, so the main sequence restarts. If setting enabled above
		// already triggered OnEnable, this call finds _running set and does nothing.
		OnEnable();
	}

	void OnEnable()
	{		
		if (!_running)
		{
			_running = true;
			InitTarget();	
		}
	}
	
	void OnDisable()
	{
		_running = false;
	}
	
	void InitTarget()
	{
	    if (Target == null)
			return;		    
		
		Target.Stop();
		Target.clip = null;
		Target.playAutomatically = false;
		
		// queue the running animations first
		_nextTime = Time.time;
		if (Animations != null)
		{
			// The first clip interrupts whatever is playing. Each later clip waits for the
			// previous ones to finish.
			QueueMode mode = QueueMode.PlayNow;
			foreach (AnimationClip clip in Animations)
			{
				_nextTime += clip.length;
				Target.PlayQueued(clip.name, mode);
				mode = QueueMode.CompleteOthers;
			}
		}
	}
	
	private void Update()
	{
		if (Target == null || !enabled || !Target.enabled)
			return;		
		
	  	// check if its time to play the next idle animation yet
		if (Time.time < _nextTime)
			return;
		
		_nextTime = Time.time;
		if (IdleAnimations != null)
		{
			// Weighted pick. With weights 1 and 3 the total is 4. A roll of 2.5 becomes 1.5 after
			// the first clip and -1.5 after the second, so the second clip is chosen.
			float random = Random.value * _totalWeight;
			foreach (IdleAnimation idle in IdleAnimations)
			{
				random -= idle.weight;
				if (random <= 0.0f)
				{
					Target.wrapMode = WrapMode.Once;
					Target.PlayQueued(idle.clip.name, QueueMode.PlayNow);
					_nextTime += idle.clip.length;
					break;
				}
			}
		}
	}
}
