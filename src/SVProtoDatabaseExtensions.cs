/// <summary>
/// Record lookups written on the id: id.GetDataByTypeAndId&lt;T&gt;().
/// </summary>
public static class SVProtoDatabaseExtensions
{
	public static T GetDataByTypeAndId<T>(this string id)
	{
		return SVProtoDatabase.GetDataByTypeAndId<T>(id);
	}
}
