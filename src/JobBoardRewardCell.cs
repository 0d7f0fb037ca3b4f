/*
 * Fills a reward cell with an item's amount and icon, and skips any label or sprite that is not
 * assigned.
 */
using UnityEngine;

public class JobBoardRewardCell : MonoBehaviour
{
    public UILabel amountLabel;
    public UISprite resourceIcon;

    public void Init(ProtoItemAmount itemAmount)
    {
        if (amountLabel != null)
        {
            amountLabel.text = itemAmount.amount.ToString();
        }

        if (resourceIcon != null)
        {
            UIHelper.SetIconForProtoItem(resourceIcon, itemAmount.item);
        }
    }
}
