/*
 * Lists the rewards of a building's next level. The upgradeable's nextLevelId is looked up as a
 * buildable, and each reward of its investment becomes a line of "+", the amount and the item
 * name, e.g. "+5" and the name, joined by newlines into one label.
 */
using System.Text;
using UnityEngine;

/// <summary>
/// The core dialog's list of what upgrading gives: the rewards of the next level's investment,
/// one "amount item" line each.
/// </summary>
public class CoreDialogUpgradeRewardsView : CoreDialogView
{
	[SerializeField] protected UILabel _rewardsLabel;

	public void InitWithData(ProtoBuilding building)
	{
		// A building that is not IProtoUpgradeable arrives as null, which leaves the label empty.
		InitWithUpgradeData(building as IProtoUpgradeable);
	}

	public void InitWithUpgradeData(IProtoUpgradeable upgradeable)
	{
		if (_rewardsLabel == null)
		{
			return;
		}
		IProtoBuildable nextLevel = upgradeable != null ? SVProtoDatabase.GetDataByTypeAndId<IProtoBuildable>(upgradeable.nextLevelId) : null;
		StringBuilder text = new StringBuilder();
		if (nextLevel != null && nextLevel.investmentData != null && nextLevel.investmentData.rewards != null)
		{
			foreach (ProtoItemAmount reward in nextLevel.investmentData.rewards)
			{
				if (reward == null)
				{
					continue;
				}
				ProtoItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(reward.item);
				if (text.Length > 0)
				{
					text.Append('\n');
				}
				// Falls back to the raw item id when the item is not in the proto database.
				text.Append('+').Append(reward.amount).Append(' ').Append(item != null ? item.GetItemName() : reward.item);
			}
		}
		_rewardsLabel.text = text.ToString();
	}
}
