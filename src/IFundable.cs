/// <summary>
/// A building that is paid to start a timed run and gives a reward at its end.
/// </summary>
public interface IFundable
{
	event FundableHandler BecameFundable;

	event FundableHandler Funded;

	bool CanFund();

	void Fund();

	int GetFundingTime();

	int GetRewardAmount();
}
