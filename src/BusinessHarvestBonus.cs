using UnityEngine;

/// <summary>
/// Added to every business by BusinessArchetype. Nothing in the code or the game data says what
/// harvest bonus it grants (no caller reads or calls it), so it adds nothing yet.
/// </summary>
public class BusinessHarvestBonus : MonoBehaviour
{
}
