using UnityEngine;

/// <summary>
/// Placed on a factory's model to carry its working animations; the factory keeps a reference to
/// it (ProductionBuilding._animationController) and plays nothing through it itself.
/// </summary>
public class ProductionAnimationController : MonoBehaviour
{
}
