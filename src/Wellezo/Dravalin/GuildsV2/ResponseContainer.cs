using System.Collections.Generic;

namespace Wellezo.Dravalin.GuildsV2
{
	/// <summary>
	/// The data part of a guilds reply: one item, or a list of them.
	/// </summary>
	public class ResponseContainer<T>
	{
		public T SingleItem;
		public List<T> Items;
	}
}
