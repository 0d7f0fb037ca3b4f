/*
 * Gates, loads and shows one kind of advertisement, and keeps a per-device record of when it was
 * shown so the data-driven cooldown and daily impression limits hold across sessions. TryExecute
 * checks the gates, lets the subclass create its ad and hook the protected handlers, takes a
 * memory snapshot and starts precaching. The loaded handler calls Show. The displayed handler logs
 * the memory difference and appends a timestamp. The dismissed, skipped and failure handlers call
 * Dispose. The history is read once in the constructor and written back after each display, as a
 * JSON array in a blob named after the ad id.
 */
using System;
using UnityEngine;
using Wellezo.Dravalin;
using Wellezo.Dravalin.Api;
using Wellezo.Dravalin.ClientProperty;
using Wellezo.Dravalin.Services.Authentication;
using Wellezo.Dravalin.Services.InRequest;
using Wellezo.Dravalin.Services.Share;
using Wellezo.Dravalin.ZLocalization;
using Wellezo.Dravalin.Log;
using Wellezo.Core.UnityUtil;
using Wellezo.ZAP.Unity;
using Wellezo.Promo.UI;
using Wellezo.Core.Util;

namespace Cityville
{
	#region AdAdapter
	/// <summary>
	/// Subclasses supply the ad object through PreExecute, Precache, Show and Dispose, and must
	/// wire the ad's events to the protected On* handlers for the display record to be updated.
	/// </summary>
	public abstract class AdAdapter
	{
		#region Constants

		private const string kLogCategory = "CityAdAdapter";
		/// <summary>
		/// Upper bound on stored timestamps; the effective cap is the smaller of this and the daily
		/// impression limit.
		/// </summary>
		private const int kMaxShownAdHistory = 25;

		#endregion

		#region Fields

		private SVBlobIO _blobIO;
		/// <summary>
		/// Display timestamps from SVTime.CurrentTime, oldest first because new ones are only
		/// appended; IsCoolingDown reads the last entry as the most recent show.
		/// </summary>
		private System.Collections.Generic.List<long> _adDisplayedHistory;
		private ProtoDorvadorAd _protoData;
		/// <summary>
		/// Set in TryExecute before Precache and read in OnDisplayed, so the logged figure is the
		/// change in resident memory across loading and showing the ad.
		/// </summary>
		private float _totalMemoryBeforeDisplayingAdInMB;

		#endregion

		#region Abstract Methods

		public abstract void Dispose();
		protected abstract void PreExecute();
		protected abstract void Precache();
		protected abstract void Show();

		#endregion

		#region Abstracted Properties

		protected abstract string LogName {
			get;
		}

		protected abstract string ProtoDorvadorAdId {
			get;
		}

		#endregion

		#region Constructors

		/// <summary>
		/// ProtoDorvadorAdId and LogName are read here, before a derived constructor body runs, so
		/// overrides must not depend on derived fields.
		/// </summary>
		public AdAdapter ()
		{
			this._protoData = SVProtoDatabase.GetDataByTypeAndId<ProtoDorvadorAd> ( ProtoDorvadorAdId );
			if ( this._protoData == null ) {
				// A missing entry leaves _protoData null, which IsEnabled turns into false, so
				// CanExecute refuses to run this ad.
				SVDebugLog.LogError ( this.LogName, string.Format ( "Ad protodata is null - {0}", ProtoDorvadorAdId ) );
			}
		
			this._adDisplayedHistory = new System.Collections.Generic.List<long>();
			// Loading needs ProtoDorvadorAdId for the blob name and fills the list created just
			// above, so it must come after that line.
			this.LoadFromDisk();
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Does nothing when any gate in CanExecute fails. Otherwise order matters: PreExecute must
		/// create the ad before Precache uses it, and the memory snapshot is taken before
		/// precaching starts.
		/// </summary>
		public void TryExecute ()
		{
			if ( this.CanExecute() ) {
				SVCrittercism.CrittercismLeaveBreadcrumb ( string.Format ( "{0} execute", this.LogName ) );
				this.PreExecute();
				this._totalMemoryBeforeDisplayingAdInMB = this.GetMemoryResidentMegaBytes();
				this.Precache();
			}
		}

		#endregion

		#region Properties

		protected bool IsEnabled
		{
			get { 
				if ( this._protoData == null ) return false;
				return this._protoData.IsEnabled;
			}
		}

		#endregion

		#region Destructors

		~AdAdapter ()
		{
			this.Dispose();
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Raised by the subclass's ad once precaching finishes, so showing waits until the ad is
		/// loaded.
		/// </summary>
		protected void OnLoaded ( object sender, EventArgs e )
		{
			SVCrittercism.CrittercismLeaveBreadcrumb ( string.Format ( "{0} loaded", this.LogName ) );
			this.Show();
		}

		protected void OnDisplayed ( object sender, EventArgs e )
		{
			SVCrittercism.CrittercismLeaveBreadcrumb ( string.Format ( "{0} displayed", this.LogName ) );

			// Example: 180 MB before precaching and 212 MB now logs Memory=32 MB; the value can be
			// negative if memory was freed in between.
			float memoryResidentAfter = this.GetMemoryResidentMegaBytes();
			float memoryResident = memoryResidentAfter - this._totalMemoryBeforeDisplayingAdInMB;
			SVDebugLog.SplunkLogSampled ( string.Format ( "{0} Memory={1} MB", this.LogName, memoryResident.ToString() ), kLogCategory );

			// Update ad displayed history
			if ( this._protoData.MaxNumberOfImpressionsPerDay <= 0 )
			{
				// With no daily limit only the latest show matters, for the cooldown check, so the
				// list is cut to that single timestamp.
				this._adDisplayedHistory.Clear();
				this._adDisplayedHistory.Add ( SVTime.CurrentTime );
				this.SaveToDisk();
			}
			else
			{
				int maxHistoryCount = Mathf.Min ( this._protoData.MaxNumberOfImpressionsPerDay, kMaxShownAdHistory );
			
				// Trims the oldest entries so the list holds at most maxHistoryCount items after
				// the append below. Example: with a limit of 3 and 3 stored entries, 3 - 3 + 1 = 1
				// is removed and 1 is added, leaving 3. A limit of 40 is capped to 25.
				if ( this._adDisplayedHistory.Count >= maxHistoryCount )
				{
					int numbersToRemove = this._adDisplayedHistory.Count - maxHistoryCount + 1;
					this._adDisplayedHistory.RemoveRange ( 0, numbersToRemove );
				}			
			
				long currentTimestamp = SVTime.CurrentTime;
				this._adDisplayedHistory.Add ( currentTimestamp );
				this.SaveToDisk();
			}
		}

		/// <summary>
		/// Dismissal, skipping and both failure paths end in Dispose, which releases the subclass's
		/// ad; a later TryExecute builds a new one in PreExecute.
		/// </summary>
		protected void OnDismissed ( object sender, EventArgs e )
		{
			SVCrittercism.CrittercismLeaveBreadcrumb ( string.Format ( "{0} dismissed", this.LogName ) );
			this.Dispose();
		}

		protected void OnSkipped ( object sender, EventArgs e )
		{
			SVCrittercism.CrittercismLeaveBreadcrumb ( string.Format ( "{0} skipped", this.LogName ) );
			this.Dispose();
		}

		protected void OnFailedToDisplay ( object sender, EventArgs e )
		{		
			SVCrittercism.CrittercismLeaveBreadcrumb ( string.Format ( "{0} failedToDisplay", this.LogName ) );

			SVDebugLog.SplunkLog ( string.Format ( "Failed to display {0}", this.LogName ) , kLogCategory );
			this.Dispose();
		}
	
		protected void OnFailedToLoad ( object sender, EventArgs e )
		{
			SVCrittercism.CrittercismLeaveBreadcrumb ( string.Format ( "{0} failedToLoad", this.LogName ) );

			SVDebugLog.SplunkLog ( string.Format ( "Failed to load {0}", this.LogName ), kLogCategory );
			this.Dispose();
		}

		#endregion

		#region Private methods

		// Returns true if it can display the ad, false otherwise
		private bool CanExecute ()
		{
			// Gates are checked in this order and the first failure stops the attempt; the
			// first-time user experience must also be complete before any ad shows.
			if ( !this.IsEnabled )
			{
				return false;
			}

			if ( !GoalsManager.Instance.FTUEComplete() )
			{
				return false;
			}

			if ( this.IsCoolingDown() )
			{
				return false;
			}

			if ( this.ReachedMaxImpressionsPerDay() )
			{
				return false;
			}

			return true;
		}

		private void LoadFromDisk ()
		{
			try
			{
				// The blob name comes from the ad id, so each subclass keeps its own history, for
				// example Interstitial_Blob.
				string blobId = this.ProtoDorvadorAdId + "_Blob"; 
				this._blobIO = new SVBlobIO ( blobId, false );
				this._blobIO.ReadContentsFromLocalStorageImmediate ( true );
			
				if ( this._blobIO.Contents != null )
				{
					// Null contents when no contents available - no need to load anything
					var shownAdHistory = (System.Collections.Generic.List<object>)Json.Deserialize ( this._blobIO.Contents );
					// Each element of the stored array is cast to long. A parse or cast error
					// lands in the catch below and leaves whatever was already added.
					if ( shownAdHistory != null )
					{
						foreach ( var o in shownAdHistory )
						{
							this._adDisplayedHistory.Add ( (long)o );
						}
					}
				}
			}
			catch ( System.Exception e )
			{
				// Errors are only logged, so the adapter continues with an empty or partial
				// history instead of failing construction.
				SVDebugLog.LogError ( this.LogName, string.Format ( "Failed to load AdAdapter from disk: {0}", e.Message ) );
			}
		}

		private void SaveToDisk ()
		{
			try
			{
				// Serializes the whole list each time, replacing the stored array.
				var json = Json.Serialize ( this._adDisplayedHistory );
				this._blobIO.Contents = json;
				this._blobIO.CompressedContents = null;
				this._blobIO.WriteContentsToLocalStorageImmediate ();
			}
			catch ( System.Exception e )
			{
				SVDebugLog.LogError ( this.LogName,
					string.Format ( "Failed to save AdAdapter to disk: {0}", e.Message ) );
			}
		}

		/// <summary>
		/// Returns true while fewer than CooldownInMinutes have passed since the newest timestamp.
		/// Example: with a cooldown of 30 and a last show 10 minutes ago, 10 &lt; 30 holds the ad
		/// back; at 30 minutes it may show again.
		/// </summary>
		private bool IsCoolingDown ()
		{
			// Don't bother with history if cooldown isn't set
			if ( this._adDisplayedHistory.Count == 0 ) return false;
			if ( this._protoData.CooldownInMinutes <= 0 ) return false;
		
			var now = SVTime.UnixTimeStampToDateTime ( SVTime.CurrentTime );
			var lastTimestamp = this._adDisplayedHistory[this._adDisplayedHistory.Count - 1];
			var lastPlayedDateTime = SVTime.UnixTimeStampToDateTime ( lastTimestamp );
			if ( now.Subtract ( lastPlayedDateTime ).TotalMinutes < this._protoData.CooldownInMinutes ) {
				return true;
			}
		
			return false;
		}

		private bool ReachedMaxImpressionsPerDay ()
		{
			// Don't bother with history if maxImpressionsPerDay isn't set
			if ( this._adDisplayedHistory.Count == 0 ) return false;
			if ( this._protoData.MaxNumberOfImpressionsPerDay <= 0 ) return false;
		
			var now = SVTime.UnixTimeStampToDateTime ( SVTime.CurrentTime );
			// Counts only shows strictly newer than now minus 24 hours, which is a rolling window
			// and not a calendar day. Example: with a limit of 2 and shows 3 and 20 hours ago, the
			// count is 2 and the limit is reached; a show from 25 hours ago would not count.
			var twentyFourHoursAgo = now.Subtract ( new TimeSpan ( 24, 0, 0 ) );
			int numImpressionsPast24Hours = 0;
			foreach ( var timestamp in this._adDisplayedHistory ) {
				var date = SVTime.UnixTimeStampToDateTime ( timestamp );
				if ( date > twentyFourHoursAgo ) {
					numImpressionsPast24Hours++;
				}
			}
		
			if ( numImpressionsPast24Hours >= this._protoData.MaxNumberOfImpressionsPerDay ) {
				return true;
			}
		
			return false;
		}

		/// <summary>
		/// Only the Android reading is used; the result stays 0 when any of the Java lookups below
		/// reports a missing object.
		/// </summary>
		private float GetMemoryResidentMegaBytes ()
		{
			float memoryResident = 0f;
			memoryResident = this.GetResidentAndroidMemoryInMB();

			return memoryResident;
		}

		private float GetResidentAndroidMemoryInMB ()
		{
			float memoryUsedInMB = 0.0f;

			AndroidJavaClass runtimeClass = new AndroidJavaClass ( "java.lang.Runtime" );
			if ( runtimeClass == null )
			{
				SVDebugLog.LogError ( this.LogName, "Could not find runtime class" );
				return memoryUsedInMB;
			}
		
			AndroidJavaObject runtimeInstance = runtimeClass.CallStatic<AndroidJavaObject> ( "getRuntime" );
			if ( runtimeInstance == null )
			{
				SVDebugLog.LogError ( this.LogName, "Could not find runtime instance" );
				return memoryUsedInMB;
			}
		
			AndroidJavaClass debugClass = new AndroidJavaClass ( "android.os.Debug" );
			if ( debugClass == null )
			{
				SVDebugLog.LogError ( this.LogName, "Could not find debug class" );
				return memoryUsedInMB;
			}

			long freeMemory = runtimeInstance.Call<long> ( "freeMemory" );
			long totalMemory = runtimeInstance.Call<long> ( "totalMemory" );	

			// Java heap in use is total minus free bytes, divided by 1048576 to give megabytes;
			// for example, 52428800 bytes gives 50. Native heap bytes are converted the same way
			// and added.
			float javaMemoryUsedInMB = (totalMemory - freeMemory) / 1048576f;
			long nativeMemoryUsed = debugClass.CallStatic<long> ( "getNativeHeapAllocatedSize" );
			float nativeMemoryUsedInMB = nativeMemoryUsed / 1048576f;
			memoryUsedInMB = javaMemoryUsedInMB + nativeMemoryUsedInMB;

			return memoryUsedInMB;
		}

		#endregion
	}
	#endregion
}
