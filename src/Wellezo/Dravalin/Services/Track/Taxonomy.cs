using System.Collections.Generic;

namespace Wellezo.Dravalin.Services.Track
{
	/// <summary>
	/// The five grouping levels a tracked stat is filed under, broadest first:
	/// new Taxonomy("get_products", "failed", "catalog_products_not_found").
	/// </summary>
	public class Taxonomy
	{
		public string Kingdom;
		public string Phylum;
		public string Class;
		public string Family;
		public string Genus;

		public Taxonomy(string kingdom = null, string phylum = null, string classLevel = null, string family = null, string genus = null)
		{
			Kingdom = kingdom;
			Phylum = phylum;
			Class = classLevel;
			Family = family;
			Genus = genus;
		}

		/// <summary>
		/// Adds the levels that are set to dictionary under "kingdom", "phylum", "class", "family"
		/// and "genus"; a null taxonomy adds nothing. Dictionary.Add is used, so none of those keys
		/// may be present already.
		/// </summary>
		public static void SetTaxonomy(Dictionary<string, object> dictionary, Taxonomy taxonomy)
		{
			if (dictionary == null || taxonomy == null)
			{
				return;
			}
			AddLevel(dictionary, "kingdom", taxonomy.Kingdom);
			AddLevel(dictionary, "phylum", taxonomy.Phylum);
			AddLevel(dictionary, "class", taxonomy.Class);
			AddLevel(dictionary, "family", taxonomy.Family);
			AddLevel(dictionary, "genus", taxonomy.Genus);
		}

		private static void AddLevel(Dictionary<string, object> dictionary, string key, string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				dictionary.Add(key, value);
			}
		}
	}
}
