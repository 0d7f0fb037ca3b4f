/// <summary>
/// Kind of vehicle. Read from the game data as a number.
/// </summary>
public enum eVehicleType
{
	kCar = 0,
	kDeliveryTruck = 1
}
