/*
 * Wraps an IBuilderConsumer connection. Every property, event subscription and rush or time query
 * is forwarded straight to that connection through Interface, so this component keeps no build
 * state of its own.
 */
using System;

[Serializable]
public class BuilderConsumer : SVInterfaceComponent<IBuilderConsumer>, IComponentInterface, IBuilderConsumer, IRushable
{
	public IProtoBuildable BuildableData
	{
		get
		{
			return Interface.BuildableData;
		}
	}

	/// <summary>
	/// Handlers are stored on the connection's own event and nothing is kept here, so a removal
	/// must reach the same connection the handler was added to.
	/// </summary>
	public event BuilderConsumerUpdateHandler StartedUsingBuilder
	{
		add
		{
			Interface.StartedUsingBuilder += value;
		}
		remove
		{
			Interface.StartedUsingBuilder -= value;
		}
	}

	public event BuilderConsumerUpdateHandler FinishedUsingBuilder
	{
		add
		{
			Interface.FinishedUsingBuilder += value;
		}
		remove
		{
			Interface.FinishedUsingBuilder -= value;
		}
	}

	public BuilderConsumer()
	{
	}

	public BuilderConsumer(IBuilderConsumer connection)
		: base(connection)
	{
	}

	public bool CanRush()
	{
		return Interface.CanRush();
	}

	public int TimeLeft()
	{
		return Interface.TimeLeft();
	}

	public int TotalTime()
	{
		return Interface.TotalTime();
	}

	public void Rush()
	{
		Interface.Rush();
	}
}
