/// <summary>
/// An action bar button with an amount (a cost) on it.
/// </summary>
public class ActionBarAmountButton : ActionBarButton
{
	public UILabel amountLabel;

	public void SetText(string text)
	{
		if (amountLabel != null)
		{
			amountLabel.text = text;
		}
	}
}
