/*
 * Selects whether a custom level-up dialog shows unlocked items or unlocked features.
 */
namespace SimCity
{
	public enum CustomLevelUpDialogType
	{
		UnlockedItems,
		UnlockedFeatures,
	}
}
