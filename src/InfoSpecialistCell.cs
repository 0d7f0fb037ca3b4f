using UnityEngine;

/// <summary>
/// A titled section of the core dialog's item grid, holding its own grid of specialist cells.
/// </summary>
public class InfoSpecialistCell : MonoBehaviour
{
	[SerializeField] protected UILabel _titleLabel;

	/// <summary>
	/// The grid the section's cells go into.
	/// </summary>
	public CityUIGrid _grid;

	public void SetItemInfo(string title)
	{
		if (_titleLabel != null)
		{
			_titleLabel.text = title ?? string.Empty;
		}
	}
}
