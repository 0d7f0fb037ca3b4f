using UnityEngine;

/// <summary>
/// One panel of the guild manager dialog. The dialog sets Manager on every panel it finds and
/// calls Refresh when the panel is shown or the guild data changes.
/// </summary>
public class GuildBasePanel : MonoBehaviour
{
	public GuildManagerDialog Manager { get; set; }

	/// <summary>Redraws the panel from the current data.</summary>
	public virtual void Refresh()
	{
	}

	/// <summary>
	/// True when the answer was a network failure, which the manager handles by closing the
	/// dialog (the panel then stops).
	/// </summary>
	protected bool IsFatal(Wellezo.Dravalin.GuildsV2.CallbackArgs result)
	{
		return Manager != null && Manager.HandleFatalError(result);
	}
}
