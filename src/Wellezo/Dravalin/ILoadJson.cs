namespace Wellezo.Dravalin
{
	/// <summary>
	/// A data model that fills itself from parsed JSON (Json.Deserialize output).
	/// </summary>
	public interface ILoadJson
	{
		/// <summary>
		/// False when json does not have the shape the model needs.
		/// </summary>
		bool LoadJson(object json);
	}
}
