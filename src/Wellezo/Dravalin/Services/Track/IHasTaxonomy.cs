namespace Wellezo.Dravalin.Services.Track
{
	/// <summary>
	/// Five grouping levels from Kingdom down to Genus; the class level is named ClassProp because
	/// class is a reserved C# keyword.
	/// </summary>
	public interface IHasTaxonomy
	{
		/// <summary>
		/// Gets or sets the kingdom.
		/// A designation for the team, product or division to which this stat is logged.
		/// </summary>
		string Kingdom { get; set; }
		/// <summary>
		/// Gets or sets the phylum.
		/// A sub-division equivalent.
		/// </summary>
		string Phylum { get; set; }
		/// <summary>
		/// Gets or sets the class.
		/// </summary>
		string ClassProp { get; set; }
		/// <summary>
		/// Gets or sets the family.
		/// </summary>
		string Family { get; set; }
		/// <summary>
		/// Gets or sets the genus.
		/// </summary>
		string Genus { get; set; }
	}
}
