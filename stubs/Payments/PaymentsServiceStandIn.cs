// Stand-in for the maker's payments service, the far side of the game's in-app purchase package (CatalogService
// and InAppPurchaseService): it answers the requests under "payments/{version}/{game}/" that reach the service
// host, keeping its state in files under Payments/ in ServiceHost.StoreRoot (the data folder):
//   catalog.json                     the catalogue it serves: a JSON array of packs, each with id, product_id,
//                                    adjustments (item key to amount) and metadata (read, never written)
//   {player}/transactions.json       the store orders credited to the player
//   {player}/failed.jsonl            the failed purchases reported, one JSON line each
// A receipt is accepted when it is the store's purchase data for that order and product, purchased, and the
// product is in the catalogue; each order is credited once (a second save of it answers "duplicate").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using Wellezo.Core.UnityUtil;

namespace ServiceStandIns
{
	public static class PaymentsServiceStandIn
	{
		public const string Route = "payments/";

		public static string Folder
		{
			get { return Path.Combine(ServiceHost.StoreRoot, "Payments"); }
		}

		[ModuleInitializer]
		internal static void Install()
		{
			ServiceHost.Register(Route, Handle);
		}

		private static string Handle(string method, string path, Dictionary<string, object> body, string playerId, out int status)
		{
			// payments/{version}/{game}/{operation...}
			string[] parts = path.Split(new char[] { '/' }, 4);
			string operation = parts.Length == 4 ? parts[3] : string.Empty;
			body = body ?? new Dictionary<string, object>();
			string player = ServiceHost.SafeName(playerId);
			status = 200;

			if (operation == "catalog" && method == "GET")
			{
				return Json.Serialize(new Dictionary<string, object> { { "products", Catalog() } });
			}
			if (operation == "screen" && method == "POST")
			{
				return Screen(body);
			}
			if (operation == "transactions" && method == "POST")
			{
				return Save(player, body);
			}
			if (operation == "transactions" && method == "GET")
			{
				return History(player, body);
			}
			if (operation == "transactions/failed" && method == "POST")
			{
				string dir = Path.Combine(Folder, player);
				Directory.CreateDirectory(dir);
				File.AppendAllText(Path.Combine(dir, "failed.jsonl"), Json.Serialize(body) + "\n");
				return Json.Serialize(new Dictionary<string, object> { { "success", true } });
			}

			status = 404;
			return Json.Serialize(new Dictionary<string, object> { { "error", "no payments operation " + method + " " + operation } });
		}

		private static List<object> Catalog()
		{
			string file = Path.Combine(Folder, "catalog.json");
			if (!File.Exists(file))
			{
				SeedCatalog(file);
			}
			List<object> catalog = File.Exists(file) ? Json.Deserialize(File.ReadAllText(file)) as List<object> : null;
			return catalog ?? new List<object>();
		}

		// Copies the shipped catalogue (found upwards from the program's folder, in the checkout) into the store.
		private static void SeedCatalog(string file)
		{
			for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			{
				string shipped = Path.Combine(dir.FullName, "stubs", "Payments", "catalog.json");
				if (File.Exists(shipped))
				{
					Directory.CreateDirectory(Folder);
					File.Copy(shipped, file);
					return;
				}
			}
		}

		private static Dictionary<string, object> CatalogEntry(string productId)
		{
			foreach (object item in Catalog())
			{
				Dictionary<string, object> entry = item as Dictionary<string, object>;
				if (entry != null && entry.GetString("product_id") == productId)
				{
					return entry;
				}
			}
			return null;
		}

		/// <summary>
		/// A purchase may go ahead when its product is in the catalogue.
		/// </summary>
		private static string Screen(Dictionary<string, object> body)
		{
			Dictionary<string, object> answer = new Dictionary<string, object>();
			bool known = CatalogEntry(body.GetString("product_id")) != null;
			answer["success"] = known;
			if (!known)
			{
				answer["error"] = "unknown product";
			}
			return Json.Serialize(answer);
		}

		private static string Save(string player, Dictionary<string, object> body)
		{
			string transactionId = body.GetString("transaction_id");
			string productId = body.GetString("product_id");
			string error = CheckReceipt(transactionId, productId, body.GetString("receipt"));
			if (error != null)
			{
				return Json.Serialize(new Dictionary<string, object> { { "success", false }, { "error", error } });
			}

			string file = Path.Combine(Folder, player, "transactions.json");
			List<object> credited = File.Exists(file) ? Json.Deserialize(File.ReadAllText(file)) as List<object> : null;
			credited = credited ?? new List<object>();
			foreach (object item in credited)
			{
				Dictionary<string, object> entry = item as Dictionary<string, object>;
				if (entry != null && entry.GetString("transaction_identifier") == transactionId)
				{
					return Json.Serialize(new Dictionary<string, object> { { "success", true }, { "duplicate", true } });
				}
			}

			Dictionary<string, object> record = new Dictionary<string, object>();
			record["transaction_identifier"] = transactionId;
			record["product_id"] = productId;
			record["item_id"] = body.GetString("item_id");
			record["os"] = body.GetString("os");
			record["occurred_at"] = body.GetString("occurred_at");
			credited.Add(record);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, Json.Serialize(credited));
			return Json.Serialize(new Dictionary<string, object> { { "success", true } });
		}

		/// <summary>
		/// Why the receipt is refused, or null when it is good.
		/// </summary>
		private static string CheckReceipt(string transactionId, string productId, string receipt)
		{
			if (string.IsNullOrEmpty(transactionId) || string.IsNullOrEmpty(productId))
			{
				return "transaction id and product id are required";
			}
			if (CatalogEntry(productId) == null)
			{
				return "unknown product " + productId;
			}
			Dictionary<string, object> data = Json.Deserialize(receipt) as Dictionary<string, object>;
			if (data == null)
			{
				return "receipt is not purchase data";
			}
			if (data.GetString("productId") != productId)
			{
				return "receipt is for another product";
			}
			string orderId = data.GetString("orderId");
			if (!string.IsNullOrEmpty(orderId) && orderId != transactionId)
			{
				return "receipt is for another order";
			}
			if (data.GetInt("purchaseState", 1) != 0)
			{
				return "receipt is not for a completed purchase";
			}
			return null;
		}

		private static string History(string player, Dictionary<string, object> body)
		{
			int page = Math.Max(1, Convert.ToInt32(body.ContainsKey("page") ? body["page"] : 1, CultureInfo.InvariantCulture));
			int perPage = Math.Max(1, Convert.ToInt32(body.ContainsKey("per_page") ? body["per_page"] : 50, CultureInfo.InvariantCulture));
			string file = Path.Combine(Folder, player, "transactions.json");
			List<object> credited = File.Exists(file) ? Json.Deserialize(File.ReadAllText(file)) as List<object> : null;
			credited = credited ?? new List<object>();

			List<object> slice = new List<object>();
			for (int i = (page - 1) * perPage; i < credited.Count && i < page * perPage; i++)
			{
				slice.Add(credited[i]);
			}
			return Json.Serialize(new Dictionary<string, object> { { "transaction_history", slice } });
		}
	}
}
