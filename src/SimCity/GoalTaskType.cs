/*
 * Enumerates seventeen goal task kinds with implicit values from zero, so inserting a member
 * renumbers later ones.
 */
namespace SimCity
{
	public enum GoalTaskType
	{
		Harvest,
		Fund,
		HaveBuilding,
		Expand,
		Upgrade,
		HaveResource,
		ResourceUpdate,
		RoadPlaced,
		NameCity,
		OrderGoods,
		CollectGoods,
		VisitFriend,
		CityProjectCompleted,
		HaveExpansion,
		EstablishFranchise,
		HaveSpecialist,
		OpenFestival
	}
}
