/// <summary>
/// Marks a component as the far end of an SVInterfaceComponent connection (a building part that
/// other parts reach through a serializable interface wrapper such as Rushable or Chargeable).
/// </summary>
public interface IComponentInterface
{
}
