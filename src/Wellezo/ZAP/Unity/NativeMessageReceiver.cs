/*
 * Receives string messages from native ad code and forwards each one, unchanged, to a static
 * dispatcher on BannerAd, InterstitialAd, PrestitialAd, RewardedAd or Credit, along with the event
 * kind that matches the handler that was called. Each handler is a one-line bridge, so the routing
 * is decided only by which method name is invoked. No state is kept here, and no call order is
 * enforced; order and meaning of events are left to the dispatchers.
 */
using UnityEngine;

namespace Wellezo.ZAP.Unity
{
    /// <summary>
    /// As a MonoBehaviour on a GameObject, this class can be the target of Unity's name-based
    /// native message calls. Those calls look methods up by their string name, so the private
    /// handlers below still run even though nothing in C# calls them. Renaming a handler or
    /// changing its single string parameter would silently stop the matching native event from
    /// arriving.
    /// </summary>
    internal class NativeMessageReceiver : MonoBehaviour
    {
        #region BannerAd

        /// <summary>
        /// Banner handlers cover only displayed, clicked and failed-to-display; no loaded,
        /// dismissed or skipped handler exists for banners here.
        /// </summary>
        private void OnBannerAdDisplayed(string message)
        {
            BannerAd.RaiseEventForNativeMessage(message, BannerAd.NativeMessageType.AdDisplayed);
        }

        private void OnBannerAdClicked(string message)
        {
            BannerAd.RaiseEventForNativeMessage(message, BannerAd.NativeMessageType.AdClicked);
        }

        private void OnBannerAdFailedToDisplay(string message)
        {
            BannerAd.RaiseEventForNativeMessage(message, BannerAd.NativeMessageType.AdFailedToDisplay);
        }

        #endregion // BannerAd

        #region InterstitialAd

        /// <summary>
        /// The payload is passed through untouched; any parsing of the message text happens inside
        /// InterstitialAd.RaiseEventForNativeMessage.
        /// </summary>
        private void OnInterstitialAdLoaded(string message)
        {
            InterstitialAd.RaiseEventForNativeMessage(message, InterstitialAd.NativeMessageType.AdLoaded);
        }

        private void OnInterstitialAdDisplayed(string message)
        {
            InterstitialAd.RaiseEventForNativeMessage(message, InterstitialAd.NativeMessageType.AdDisplayed);
        }

        private void OnInterstitialAdClicked(string message)
        {
            InterstitialAd.RaiseEventForNativeMessage(message, InterstitialAd.NativeMessageType.AdClicked);
        }

        private void OnInterstitialAdDismissed(string message)
        {
            InterstitialAd.RaiseEventForNativeMessage(message, InterstitialAd.NativeMessageType.AdDismissed);
        }

        /// <summary>
        /// Skipped is reported separately from dismissed, so a native side that sends both produces
        /// two distinct events.
        /// </summary>
        private void OnInterstitialAdSkipped(string message)
        {
            InterstitialAd.RaiseEventForNativeMessage(message, InterstitialAd.NativeMessageType.AdSkipped);
        }

        private void OnInterstitialAdFailedToLoad(string message)
        {
            InterstitialAd.RaiseEventForNativeMessage(message, InterstitialAd.NativeMessageType.AdFailedToLoad);
        }

        private void OnInterstitialAdFailedToDisplay(string message)
        {
            InterstitialAd.RaiseEventForNativeMessage(message, InterstitialAd.NativeMessageType.AdFailedToDisplay);
        }

        #endregion // InterstitialAd

        #region PrestitialAd

        /// <summary>
        /// Prestitial handlers mirror the interstitial set one for one, with the same seven event
        /// kinds routed to PrestitialAd instead.
        /// </summary>
        private void OnPrestitialAdLoaded(string message)
        {
            PrestitialAd.RaiseEventForNativeMessage(message, PrestitialAd.NativeMessageType.AdLoaded);
        }

        private void OnPrestitialAdDisplayed(string message)
        {
            PrestitialAd.RaiseEventForNativeMessage(message, PrestitialAd.NativeMessageType.AdDisplayed);
        }

        private void OnPrestitialAdClicked(string message)
        {
            PrestitialAd.RaiseEventForNativeMessage(message, PrestitialAd.NativeMessageType.AdClicked);
        }

        private void OnPrestitialAdDismissed(string message)
        {
            PrestitialAd.RaiseEventForNativeMessage(message, PrestitialAd.NativeMessageType.AdDismissed);
        }

        private void OnPrestitialAdSkipped(string message)
        {
            PrestitialAd.RaiseEventForNativeMessage(message, PrestitialAd.NativeMessageType.AdSkipped);
        }

        private void OnPrestitialAdFailedToLoad(string message)
        {
            PrestitialAd.RaiseEventForNativeMessage(message, PrestitialAd.NativeMessageType.AdFailedToLoad);
        }

        private void OnPrestitialAdFailedToDisplay(string message)
        {
            PrestitialAd.RaiseEventForNativeMessage(message, PrestitialAd.NativeMessageType.AdFailedToDisplay);
        }

        #endregion // PrestitialAd

        #region RewardedAd

        /// <summary>
        /// Rewarded ads have no skipped handler in this class, unlike interstitial and prestitial
        /// ads.
        /// </summary>
        private void OnRewardedAdLoaded(string message)
        {
            RewardedAd.RaiseEventForNativeMessage(message, RewardedAd.NativeMessageType.AdLoaded);
        }

        private void OnRewardedAdDisplayed(string message)
        {
            RewardedAd.RaiseEventForNativeMessage(message, RewardedAd.NativeMessageType.AdDisplayed);
        }

        private void OnRewardedAdClicked(string message)
        {
            RewardedAd.RaiseEventForNativeMessage(message, RewardedAd.NativeMessageType.AdClicked);
        }

        private void OnRewardedAdDismissed(string message)
        {
            RewardedAd.RaiseEventForNativeMessage(message, RewardedAd.NativeMessageType.AdDismissed);
        }

        /// <summary>
        /// Load and display failures are kept as separate event kinds, so a listener can tell a
        /// failed request from a failed show.
        /// </summary>
        private void OnRewardedAdFailedToLoad(string message)
        {
            RewardedAd.RaiseEventForNativeMessage(message, RewardedAd.NativeMessageType.AdFailedToLoad);
        }

        private void OnRewardedAdFailedToDisplay(string message)
        {
            RewardedAd.RaiseEventForNativeMessage(message, RewardedAd.NativeMessageType.AdFailedToDisplay);
        }

        #endregion // RewardedAd

        #region Credit

        /// <summary>
        /// Credit events are not tied to a particular ad format and go to their own dispatcher.
        /// </summary>
        private void OnCreditAvailable(string message)
        {
            Credit.RaiseEventForNativeMessage(message, Credit.NativeMessageType.CreditAvailable);
        }

        /// <summary>
        /// This is the only handler that calls RaiseEventWithParameterForNativeMessage; every other
        /// handler in this class uses RaiseEventForNativeMessage.
        /// </summary>
        private void OnValidationComplete(string message)
        {
            Credit.RaiseEventWithParameterForNativeMessage(message, Credit.NativeMessageType.ValidationComplete);
        }

        #endregion // Credit
    }
}
