using System.Collections.Generic;

/// <summary>
/// One step's action in a sequence node. An effect does its work when started and reports its end
/// with Finish or Fail (at once, or later from a callback); until then it evaluates as
/// InProgress. A plain effect owns no further effects; SVSequenceMultiEffect gathers some.
/// </summary>
public abstract class SVSequenceEffect : SVSequenceEffectsOwner
{
	protected override List<SVSequenceEffect> GetEffects()
	{
		return new List<SVSequenceEffect>();
	}

	protected override SequenceTaskResult OnEvaluate()
	{
		if (Failed)
		{
			return SequenceTaskResult.Failed;
		}
		return Done ? SequenceTaskResult.Finished : SequenceTaskResult.InProgress;
	}
}
