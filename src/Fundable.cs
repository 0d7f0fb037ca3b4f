using System;

/// <summary>
/// Forwards every IFundable member to the connected IFundable. Event subscriptions attach to the
/// connected object.
/// </summary>
[Serializable]
public class Fundable : SVInterfaceComponent<IFundable>, IFundable
{
	public Fundable()
	{
	}

	public Fundable(IFundable connection)
		: base(connection)
	{
	}

	public event FundableHandler BecameFundable
	{
		add
		{
			Interface.BecameFundable += value;
		}
		remove
		{
			Interface.BecameFundable -= value;
		}
	}

	public event FundableHandler Funded
	{
		add
		{
			Interface.Funded += value;
		}
		remove
		{
			Interface.Funded -= value;
		}
	}

	public bool CanFund()
	{
		return Interface.CanFund();
	}

	public void Fund()
	{
		Interface.Fund();
	}

	public int GetFundingTime()
	{
		return Interface.GetFundingTime();
	}

	public int GetRewardAmount()
	{
		return Interface.GetRewardAmount();
	}
}
