using UnityEngine;

/// <summary>
/// The heading over an entity being placed; ItemAOE shows the area-of-effect bonus the building
/// gives where it stands.
/// </summary>
public class BuildingHeading : MonoBehaviour
{
	public BuildingHeadingAOE ItemAOE;
}
