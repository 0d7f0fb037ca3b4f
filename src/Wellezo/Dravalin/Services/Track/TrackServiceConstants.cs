using System.Text;

namespace Wellezo.Dravalin.Services.Track
{
	/// <summary>
	/// Names the track service knows fields and values by.
	/// </summary>
	public static class TrackServiceConstants
	{
		/// <summary>
		/// Keys of the string values of a count-detail stat, by position.
		/// </summary>
		public static readonly string[] StringNames = { "string1", "string2", "string3", "string4", "string5" };

		/// <summary>
		/// Keys of the number values of a count-detail stat, by position.
		/// </summary>
		public static readonly string[] NumberNames = { "number1", "number2", "number3", "number4", "number5" };

		public static string StringValue(Channel value)
		{
			return Name(value.ToString());
		}

		public static string StringValue(PerfMetric value)
		{
			return Name(value.ToString());
		}

		public static string StringValue(NumFriendsMetric value)
		{
			return Name(value.ToString());
		}

		public static string StringValue(Gender value)
		{
			return Name(value.ToString());
		}

		public static string StringValue(Provider value)
		{
			return Name(value.ToString());
		}

		/// <summary>
		/// An enum name as the service spells it: lower case, words joined by '_'
		/// ("NetworkFriends" is "network_friends").
		/// </summary>
		private static string Name(string enumName)
		{
			StringBuilder name = new StringBuilder();
			for (int i = 0; i < enumName.Length; i++)
			{
				char c = enumName[i];
				if (char.IsUpper(c) && i > 0)
				{
					name.Append('_');
				}
				name.Append(char.ToLowerInvariant(c));
			}
			return name.ToString();
		}
	}
}
