/// <summary>
/// What kind of UI prefab a ProtoUIManagerData entry names.
/// </summary>
public enum ProtoUIManagerEntryType
{
}
