/// <summary>
/// A sequence of actions (SVProtoAction) that SVActionManager runs; an action knows the sequence
/// running it. No part of this game builds one.
/// </summary>
public class SVActionSequence
{
}
