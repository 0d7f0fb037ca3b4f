/// <summary>
/// A node of particle effects of type T.
/// </summary>
public interface IProtoParticles<T>
{
}
