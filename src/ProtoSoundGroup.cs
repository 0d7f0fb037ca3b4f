/// <summary>
/// The groups sounds are muted by.
/// </summary>
public enum ProtoSoundGroup
{
	music,
	fx
}
