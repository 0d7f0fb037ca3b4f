using System.Collections.Generic;

namespace Wellezo.Dravalin
{
	/// <summary>
	/// A data model that writes itself as a JSON object for a service request.
	/// </summary>
	public interface IToJson
	{
		Dictionary<string, object> ToJson();
	}
}
