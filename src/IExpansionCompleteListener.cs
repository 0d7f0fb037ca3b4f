/// <summary>
/// A building part that wants to know about the land expansion it stands in: its state when the
/// building is set up there, and when the expansion is completed.
/// </summary>
public interface IExpansionCompleteListener
{
	void InitInExpansion(bool isExpansionComplete);

	void InitInUnplayableExpansion();

	void HandleExpansionComplete();
}
