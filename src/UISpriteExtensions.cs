/// <summary>
/// UISprite helpers.
/// </summary>
public static class UISpriteExtensions
{
	/// <summary>
	/// Shows another sprite while keeping the widget's current width and height.
	/// </summary>
	public static void SetSpriteWithoutResizing(this UISprite sprite, string spriteName)
	{
		if (sprite == null)
		{
			return;
		}
		int width = sprite.width;
		int height = sprite.height;
		sprite.spriteName = spriteName;
		sprite.width = width;
		sprite.height = height;
	}
}
