/*
 * Serializable wrapper that forwards each IChargeable call unchanged to the Interface held by its
 * SVInterfaceComponent base, so ChargeableBuilding can list these components directly.
 */
using System;

[Serializable]
public class Chargeable : SVInterfaceComponent< IChargeable >, IComponentInterface, IChargeable
{
	/// <summary>
	/// Default contstructor.
	/// </summary>
	public Chargeable()
	{
	}
	public Chargeable( IChargeable connection)
		: base( connection )
	{}
	public bool AllowCharge( int chargeAmount )
	{
	    return  Interface.AllowCharge( chargeAmount );
	}

    public void ChargeAmountUpdated(int currentCharge, int delta, int chargeCapacity)
    {
        Interface.ChargeAmountUpdated(currentCharge, delta, chargeCapacity);
    }

    public void ChargeCapacityReached()
    {
        Interface.ChargeCapacityReached();
    }
}
