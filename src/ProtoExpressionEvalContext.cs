/// <summary>
/// What a formula is evaluated for. In the editor (IsEditor) functions that read the running game
/// answer with neutral values instead.
/// </summary>
public class ProtoExpressionEvalContext
{
	public bool IsEditor;
}
