/// <summary>
/// The reward for connecting the game to Facebook. CollectFBIncentive grants it once per player
/// (the flag FLAG_FB_INCENTIVE_COLLECTED remembers it): the item and amount named by the settings
/// FacebookConnectRewardItem and FacebookConnectRewardAmount; nothing when the data has none.
/// </summary>
public static class FacebookConnectDialog
{
	public const string FLAG_FB_INCENTIVE_COLLECTED = "fbConnectIncentiveCollected";
	public const string REWARD_ITEM_SETTING = "FacebookConnectRewardItem";
	public const string REWARD_AMOUNT_SETTING = "FacebookConnectRewardAmount";

	public static void CollectFBIncentive()
	{
		if (FlagsHelper.IsFlagSet(FLAG_FB_INCENTIVE_COLLECTED))
		{
			return;
		}
		ProtoSetting itemSetting = SVProtoDatabase.GetDataByTypeAndId<ProtoSetting>(REWARD_ITEM_SETTING);
		ProtoSetting amountSetting = SVProtoDatabase.GetDataByTypeAndId<ProtoSetting>(REWARD_AMOUNT_SETTING);
		if (itemSetting == null || amountSetting == null || string.IsNullOrEmpty(itemSetting.stringValue))
		{
			return;
		}
		int amount;
		if (!int.TryParse(amountSetting.stringValue, out amount) || amount <= 0)
		{
			return;
		}
		FlagsHelper.SetFlag(FLAG_FB_INCENTIVE_COLLECTED, "Facebook connect incentive");
		InventoryHelper.ForceAddItem(itemSetting.stringValue, amount, "Facebook Connect Incentive", HudResourceUpdateActionType.Doober, string.Empty, null);
		SVGameManager.RequestSaveUserBlob();
	}
}
