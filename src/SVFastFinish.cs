using System;

/// <summary>
/// The fast-finish prompt ("perform this action now?"): DidShowFastFinishPrompt is raised with
/// the action to run once the player agrees; the UI manager shows the question.
/// </summary>
public static class SVFastFinish
{
	public static event Action<Action> DidShowFastFinishPrompt;
}
