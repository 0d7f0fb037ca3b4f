/// <summary>
/// Told when a log card in the logging dialog is clicked.
/// </summary>
public interface ILoggingCardListener
{
	void OnLoggingCardClick(CityLoggingCard card);
}
