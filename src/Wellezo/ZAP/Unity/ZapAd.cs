using System;
using System.Collections.Generic;

using UnityEngine;

namespace Wellezo.ZAP.Unity
{
	/// <summary>
	/// An ad placement shown through the ad SDK's native plugin. Precache asks the plugin to load an
	/// ad, Show to show the loaded one; the plugin answers by message to the object carrying
	/// NativeMessageReceiver ("On{Type}Ad{Event}", with this ad's id as the message), which raises the
	/// matching event on this ad. Dispose ends the ad; later answers for it are dropped.
	/// </summary>
	public abstract class ZapAd : IDisposable
	{
		/// <summary>
		/// The answers the plugin sends about an ad.
		/// </summary>
		public enum NativeMessageType
		{
			AdLoaded,
			AdDisplayed,
			AdClicked,
			AdDismissed,
			AdSkipped,
			AdFailedToLoad,
			AdFailedToDisplay
		}

		public const string ReceiverObjectName = "ZAPNativeMessageReceiver";

		private static readonly Dictionary<string, ZapAd> liveAds = new Dictionary<string, ZapAd>();
		private static int nextId;

		private readonly string adType;
		private readonly string placement;
		private readonly string id;

		public event EventHandler AdLoaded;
		public event EventHandler AdDisplayed;
		public event EventHandler AdClicked;
		public event EventHandler AdDismissed;
		public event EventHandler AdSkipped;
		public event EventHandler AdFailedToLoad;
		public event EventHandler AdFailedToDisplay;

		/// <summary>
		/// adType names the kind of ad in the plugin's messages ("Interstitial"); placement is the ad
		/// slot configured for the game ("MOB_CVM_I12").
		/// </summary>
		protected ZapAd(string adType, string placement)
		{
			this.adType = adType;
			this.placement = placement;
			EnsureReceiver();
			lock (liveAds)
			{
				nextId++;
				id = adType + "-" + nextId;
				liveAds[id] = this;
			}
		}

		public void Precache()
		{
			ZapAdsPlugin.Precache(adType, placement, id, ReceiverObjectName);
		}

		public void Show()
		{
			ZapAdsPlugin.Show(adType, placement, id, ReceiverObjectName);
		}

		public void Dispose()
		{
			bool wasLive;
			lock (liveAds)
			{
				wasLive = liveAds.Remove(id);
			}
			if (wasLive)
			{
				ZapAdsPlugin.Dispose(adType, id);
			}
		}

		/// <summary>
		/// Raises the event of messageType on the live ad whose id is message.
		/// </summary>
		internal static void RaiseEventForNativeMessage(string message, NativeMessageType messageType)
		{
			ZapAd ad;
			lock (liveAds)
			{
				if (message == null || !liveAds.TryGetValue(message, out ad))
				{
					return;
				}
			}

			EventHandler handler = null;
			switch (messageType)
			{
				case NativeMessageType.AdLoaded:
					handler = ad.AdLoaded;
					break;
				case NativeMessageType.AdDisplayed:
					handler = ad.AdDisplayed;
					break;
				case NativeMessageType.AdClicked:
					handler = ad.AdClicked;
					break;
				case NativeMessageType.AdDismissed:
					handler = ad.AdDismissed;
					break;
				case NativeMessageType.AdSkipped:
					handler = ad.AdSkipped;
					break;
				case NativeMessageType.AdFailedToLoad:
					handler = ad.AdFailedToLoad;
					break;
				case NativeMessageType.AdFailedToDisplay:
					handler = ad.AdFailedToDisplay;
					break;
			}
			if (handler != null)
			{
				handler(ad, EventArgs.Empty);
			}
		}

		private static void EnsureReceiver()
		{
			if (GameObject.Find(ReceiverObjectName) == null)
			{
				GameObject receiver = new GameObject(ReceiverObjectName);
				UnityEngine.Object.DontDestroyOnLoad(receiver);
				receiver.AddComponent<NativeMessageReceiver>();
			}
		}
	}
}
