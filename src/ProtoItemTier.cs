/// <summary>
/// Tier of an item, from the plainest (T1) to the most advanced (T4).
/// </summary>
public enum ProtoItemTier
{
	T1,
	T2,
	T3,
	T4
}
