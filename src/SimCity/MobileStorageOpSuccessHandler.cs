/*
 * Success callback for a mobile storage operation, with a zids list and response dictionary.
 */
using System.Collections.Generic;

namespace SimCity
{
	public delegate void MobileStorageOpSuccessHandler(List<string> zids, Dictionary<string, object> responseData);
}
