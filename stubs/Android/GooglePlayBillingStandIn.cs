// Stand-in for the Google Play billing service (the Java class com.wellezo.payments.GooglePlayBillingService reached
// through Android's Java bridge, device stand-in). It answers the way the plugin does, by UnitySendMessage to the
// callback object named when it was made, and keeps its state in the data folder (Application.persistentDataPath):
//   google-play/products.json   the store listing it serves: a JSON array of products, each with productId, title,
//                               description, price, price_currency_code and price_amount_micros (read, never written);
//                               a data folder without one starts with the listing shipped beside this file
//                               (stubs/Android/google-play-products.json, the products set up for the game's catalogue)
//   google-play/purchases.json  purchases paid and not yet consumed
// Nobody pays: a purchase is answered as failed and unpaid, unless a test has called PayNextPurchase first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

public static class GooglePlayBillingStandIn
{
	private const int ResultOk = -1;			// Android Activity.RESULT_OK
	private const int ResultCanceled = 0;		// Android Activity.RESULT_CANCELED
	private const int ResponseOk = 0;
	private const int ResponseItemUnavailable = 4;
	private const int ResponseItemAlreadyOwned = 7;

	private static bool s_payNextPurchase;

	// Quotes escaped as \" rather than \u0022, as the plugin writes them.
	private static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	/// <summary>
	/// For tests only: the next purchase asked for is paid (once).
	/// </summary>
	public static void PayNextPurchase()
	{
		s_payNextPurchase = true;
	}

	private static string Folder
	{
		get { return Path.Combine(Application.persistentDataPath ?? string.Empty, "google-play"); }
	}

	private static JsonArray ReadArray(string fileName)
	{
		string path = Path.Combine(Folder, fileName);
		if (fileName == "products.json" && !File.Exists(path))
		{
			SeedListing(path);
		}
		if (!File.Exists(path))
		{
			return new JsonArray();
		}
		return JsonNode.Parse(File.ReadAllText(path)) as JsonArray ?? new JsonArray();
	}

	// Copies the shipped listing (found upwards from the program's folder, in the checkout) into the data folder.
	private static void SeedListing(string path)
	{
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
		{
			string shipped = Path.Combine(dir.FullName, "stubs", "Android", "google-play-products.json");
			if (File.Exists(shipped))
			{
				Directory.CreateDirectory(Folder);
				File.Copy(shipped, path);
				return;
			}
		}
	}

	private static void WriteArray(string fileName, JsonArray array)
	{
		Directory.CreateDirectory(Folder);
		File.WriteAllText(Path.Combine(Folder, fileName), array.ToJsonString(s_json));
	}

	private static string Text(JsonNode node, string key)
	{
		JsonObject obj = node as JsonObject;
		JsonNode value = obj != null ? obj[key] : null;
		return value != null ? value.ToString() : null;
	}

	internal class JavaClass : JavaClassStandIn
	{
		public override JavaObjectStandIn New(object[] args)
		{
			return new Service(args.Length > 0 ? args[0] as string : null);
		}
	}

	private class Service : JavaObjectStandIn
	{
		private readonly string m_callbackObjectName;

		public Service(string callbackObjectName)
		{
			m_callbackObjectName = callbackObjectName;
		}

		public override object Call(string methodName, object[] args)
		{
			string argument = args.Length > 0 ? args[0] as string : null;
			switch (methodName)
			{
			case "bindService":
				Reply("OnInitializationCallback", new JsonObject { ["status"] = true });
				return true;
			case "getItemSkus":
				GetItemSkus(argument);
				return null;
			case "purchase":
				Purchase(argument);
				return null;
			case "getPurchases":
				foreach (JsonNode purchase in ReadArray("purchases.json"))
				{
					Reply("OnPurchaseCallback", Paid(purchase.ToJsonString(s_json)));
				}
				return null;
			case "consume":
				Consume(argument);
				return null;
			default:
				return null;
			}
		}

		private void GetItemSkus(string skusJson)
		{
			JsonArray skus = skusJson != null ? JsonNode.Parse(skusJson) as JsonArray : null;
			List<string> wanted = skus != null ? skus.Select(s => s != null ? s.ToString() : null).ToList() : new List<string>();
			JsonArray listing = ReadArray("products.json");
			JsonArray products = new JsonArray();
			foreach (string sku in wanted)
			{
				JsonNode product = listing.FirstOrDefault(p => Text(p, "productId") == sku);
				if (product != null)
				{
					products.Add(product.DeepClone());
				}
			}
			Reply("OnGetProductsCallback", new JsonObject { ["status"] = true, ["products"] = products });
		}

		private void Purchase(string requestJson)
		{
			JsonNode request = requestJson != null ? JsonNode.Parse(requestJson) : null;
			string productId = Text(request, "product_id");
			bool pays = s_payNextPurchase;
			s_payNextPurchase = false;
			if (!pays)
			{
				Reply("OnPurchaseCallback", new JsonObject
				{
					["status"] = false,
					["errorCode"] = 0,
					["errorMessage"] = "Payment not made",
				});
				return;
			}

			JsonArray owned = ReadArray("purchases.json");
			if (!ReadArray("products.json").Any(p => Text(p, "productId") == productId))
			{
				Reply("OnPurchaseCallback", new JsonObject { ["status"] = true, ["RESULT_CODE"] = ResultOk, ["RESPONSE_CODE"] = ResponseItemUnavailable });
				return;
			}
			if (owned.Any(p => Text(p, "productId") == productId))
			{
				Reply("OnPurchaseCallback", new JsonObject { ["status"] = true, ["RESULT_CODE"] = ResultCanceled, ["RESPONSE_CODE"] = ResponseItemAlreadyOwned });
				return;
			}

			JsonObject purchase = new JsonObject
			{
				["orderId"] = "GPA." + Guid.NewGuid().ToString("N"),
				["productId"] = productId,
				["purchaseTime"] = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds,
				["purchaseState"] = 0,
				["developerPayload"] = Text(request, "developer_payload"),
				["purchaseToken"] = Guid.NewGuid().ToString("N"),
			};
			owned.Add(purchase);
			WriteArray("purchases.json", owned);
			Reply("OnPurchaseCallback", Paid(purchase.ToJsonString(s_json)));
		}

		private static JsonObject Paid(string purchaseData)
		{
			return new JsonObject
			{
				["status"] = true,
				["RESULT_CODE"] = ResultOk,
				["RESPONSE_CODE"] = ResponseOk,
				["INAPP_PURCHASE_DATA"] = purchaseData,
				["INAPP_DATA_SIGNATURE"] = string.Empty,
			};
		}

		private static void Consume(string requestJson)
		{
			JsonNode request = requestJson != null ? JsonNode.Parse(requestJson) : null;
			string token = Text(request, "token");
			JsonArray owned = ReadArray("purchases.json");
			JsonNode consumed = owned.FirstOrDefault(p => Text(p, "purchaseToken") == token);
			if (consumed != null)
			{
				owned.Remove(consumed);
				WriteArray("purchases.json", owned);
			}
		}

		private void Reply(string methodName, JsonObject reply)
		{
			JavaStandIns.UnitySendMessage(m_callbackObjectName, methodName, reply.ToJsonString(s_json));
		}
	}
}
