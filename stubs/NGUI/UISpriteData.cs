// Stand-in for NGUI's UISpriteData (NGUI UI library stand-in): one sprite's name and its rectangle in an atlas.
[System.Serializable]
public class UISpriteData
{
	public string name = "Sprite";
	public int x = 0;
	public int y = 0;
	public int width = 0;
	public int height = 0;
}
