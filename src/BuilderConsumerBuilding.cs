/*
 * Connects a BuilderConsumer's start and finish events to BuilderManager. When building starts,
 * this object registers with the manager and sets isBuilderInUse; when it finishes, it releases
 * the builder. SetConsumer unsubscribes from the current consumer before subscribing to a new one,
 * and OnDestroy unsubscribes.
 */
using UnityEngine;

public class BuilderConsumerBuilding : MonoBehaviour
{
	public BuilderConsumer builderConsumer;

	public bool isBuilderInUse { get; private set; }

	private void Awake()
	{
		isBuilderInUse = false;
		SetConsumer(builderConsumer);
	}

	private void OnDestroy()
	{
		StopListening();
	}

	public void SetConsumer(BuilderConsumer consumer)
	{
		// Unsubscribing first means a repeated call with the same consumer does not attach the
		// handlers twice.
		StopListening();
		if (consumer != null)
		{
			builderConsumer = consumer;
			builderConsumer.StartedUsingBuilder += OnStartedUsingBuilder;
			builderConsumer.FinishedUsingBuilder += OnFinishedUsingBuilder;
		}
	}

	private void StopListening()
	{
		if (builderConsumer != null)
		{
			builderConsumer.StartedUsingBuilder -= OnStartedUsingBuilder;
			builderConsumer.FinishedUsingBuilder -= OnFinishedUsingBuilder;
		}
	}

	private void OnStartedUsingBuilder()
	{
		BuilderManager.Instance.StartUsingBuilder(this);
		isBuilderInUse = true;
	}

	private void OnFinishedUsingBuilder()
	{
		BuilderManager.Instance.FinishedUsingBuilder(this);
		isBuilderInUse = false;
	}

	/// <summary>
	/// Absolute finish time, in the same units as TimeLeft. For example, CurrentTime 1000 plus
	/// TimeLeft 30 gives 1030.
	/// </summary>
	public long FinishTime
	{
		get
		{
			return SVTime.CurrentTime + builderConsumer.TimeLeft();
		}
	}
}
