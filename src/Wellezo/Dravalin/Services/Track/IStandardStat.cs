namespace Wellezo.Dravalin.Services.Track
{
	/// <summary>
	/// Identity fields attached to a stat; LogWithSNUid selects which identifier is logged.
	/// </summary>
	public interface IStandardStat
	{
		/// <summary>
		/// Gets or sets the SN uid.
		/// </summary>
		string SNUid { 
			get; 
			set; 
		}
		
		/// <summary>
		/// Gets or sets the client identifier.
		/// </summary>
		string ClientId {
			get;
			set;
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether the SN UID should be used instead of the zid.
		/// </summary>
		bool LogWithSNUid {
			get;
			set;
		}
		
		/// <summary> 
		/// Gets or sets the app ID.
		/// </summary>
		string OverrideAppId {
			get;
			set;
		}
		
		/// <summary>
		/// Gets or sets the snid for overriding the stats.
		/// </summary>
		string OverrideSnid {
			get;
			set;
		}
		
		/// <summary>
		/// Gets or sets the primary SN.
		/// </summary>
		double PrimarySn {
			// PrimarySn and PrimaryZid are doubles while Zid and SNUid are strings, so values need
			// converting when moved between them.
			get;
			set;
		}
		
		/// <summary>
		/// Gets or sets the primary ZID.
		/// </summary>
		double PrimaryZid {
			get;
			set;
		}
		
		/// <summary>
		/// Gets or sets the zid for Track.
		/// </summary>
		string Zid {
			get;
			set;
		}
	}
}
