/// <summary>
/// Kind of message-of-the-day card.
/// </summary>
public enum MotdCardType
{
	Default = 0,
	StarterPack = 1,
	FlashSale = 2
}
