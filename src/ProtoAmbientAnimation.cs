/// <summary>
/// An ambient animation a building's state plays, as a particle node's payload.
/// </summary>
public class ProtoAmbientAnimation
{
}
