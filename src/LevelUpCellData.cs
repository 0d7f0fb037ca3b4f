/// <summary>
/// Holds an integer type and a text label for one cell.
/// </summary>
public class LevelUpCellData
{
	public int type;

	public string label;
}
