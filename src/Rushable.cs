using System;

/// <summary>
/// Expects a component that implements IRushable
/// Provides this connection as a serializable interface.
/// </summary>

[System.Serializable]
public class Rushable : SVInterfaceComponent< IRushable >, IComponentInterface, IRushable
{
	public Rushable() { }
	public Rushable( IRushable connection ) : base(connection) { }

	/// <summary>
	/// Each member forwards to the connected IRushable. RushableBuilding checks IsValid before it
	/// calls them.
	/// </summary>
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
