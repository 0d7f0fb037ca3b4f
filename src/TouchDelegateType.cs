/// <summary>
/// What a touch delegate forwards touches for.
/// </summary>
public enum TouchDelegateType
{
	entity
}
