/*
 * Chooses whether an override replaces a value or multiplies it, matched by id or by type.
 */
namespace SimCity
{
	public enum OverrideType
	{
		OverrideIdWithValue,
		OverrideTypeWithValue,
		MultiplyIdByModifier,		
		MultiplyTypeByModifier
	}
}
