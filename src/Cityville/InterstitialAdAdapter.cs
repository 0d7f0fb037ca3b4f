/*
 * Concrete adapter for the full-screen ad. PreExecute creates a fresh ad object on each run and
 * hooks all six ad events to the base handlers. Dispose releases the ad and clears the reference,
 * so later Dispose calls from handlers or the finalizer do nothing.
 */
using UnityEngine;

namespace Cityville
{
	public class InterstitialAdAdapter : AdAdapter
	{
		Wellezo.ZAP.Unity.InterstitialAd _ad;

		public InterstitialAdAdapter () : base()
		{
		}

		protected override void PreExecute ()
		{
			this._ad = new Wellezo.ZAP.Unity.InterstitialAd ( "MOB_CVM_I12" );
			this._ad.AdLoaded += OnLoaded;
			this._ad.AdDisplayed += OnDisplayed;
			this._ad.AdDismissed += OnDismissed;
			this._ad.AdSkipped += OnSkipped;
			this._ad.AdFailedToDisplay += OnFailedToDisplay;
			this._ad.AdFailedToLoad += OnFailedToLoad;
		}

		protected override void Precache ()
		{
			this._ad.Precache();
		}

		protected override void Show ()
		{
			this._ad.Show();
		}

		public override void Dispose ()
		{
			if ( this._ad != null )
			{
				this._ad.Dispose();
				this._ad = null;
			}
		}

		protected override string LogName {
			get { return "InterstitialAd"; }
		}

		protected override string ProtoDorvadorAdId {
			get { return "Interstitial"; }
		}
	}
}
