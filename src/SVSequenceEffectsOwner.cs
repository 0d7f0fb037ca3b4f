using System.Collections.Generic;

/// <summary>
/// A sequence task that carries a list of effects along with it: the list is built by GetEffects
/// when the task is initialised (and again before each validation), and the effects are
/// initialised, started, reset and told of leaving the node together with their owner. How the
/// effects are evaluated and validated is up to the subclass.
/// </summary>
public abstract class SVSequenceEffectsOwner : SVSequenceTask
{
	protected List<SVSequenceEffect> effects;

	protected abstract List<SVSequenceEffect> GetEffects();

	protected override void OnInit()
	{
		base.OnInit();
		effects = GetEffects();
		if (effects != null)
		{
			for (int i = 0; i < effects.Count; i++)
			{
				effects[i].Init(Owner);
			}
		}
	}

	protected override void OnStart()
	{
		base.OnStart();
		if (effects != null)
		{
			for (int i = 0; i < effects.Count; i++)
			{
				effects[i].StartTask();
			}
		}
	}

	protected override void OnReset()
	{
		base.OnReset();
		if (effects != null)
		{
			for (int i = 0; i < effects.Count; i++)
			{
				effects[i].ResetTask();
			}
		}
	}

	protected override void OnLeaveNode()
	{
		base.OnLeaveNode();
		if (effects != null)
		{
			for (int i = 0; i < effects.Count; i++)
			{
				effects[i].LeaveNode();
			}
		}
	}
}
