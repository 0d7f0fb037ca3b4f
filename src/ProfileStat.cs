/*
 * Holds the serialized label and line references for one profile statistic row.
 */
using UnityEngine;

public class ProfileStat : MonoBehaviour
{
	[SerializeField]
	public UILabel _nameLabel;

	[SerializeField]
	public UILabel _amountLabel;

	[SerializeField]
	public GameObject _lineSprite;
}
