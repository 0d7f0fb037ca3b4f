// Stand-in for HTTP.URL of the UnityHTTP library (outside library): URL encoding of text for a query string.
using System;

namespace HTTP
{
	public static class URL
	{
		/// <summary>
		/// The text with every character outside the unreserved set percent-encoded (UTF-8).
		/// </summary>
		public static string Encode(string value)
		{
			return value == null ? string.Empty : Uri.EscapeDataString(value);
		}
	}
}
