using UnityEngine;

/// <summary>
/// Added to civic (production) buildings by CivicArchetype. No caller uses it and the game data
/// names no crafting sounds, so it plays nothing yet.
/// </summary>
public class ProductionCraftingSoundController : MonoBehaviour
{
}
