using UnityEngine;

namespace Wellezo.Payments.IAP.Impl
{
    /// <summary>
    /// Facts about the device that choose the store backend.
    /// </summary>
    public static class Device
    {
        private static bool? isAmazon;

        /// <summary>
        /// True on Amazon devices (Kindle Fire), whose store is Amazon's rather than Google Play:
        /// Android's Build.MANUFACTURER reads "Amazon" there. Asked once, then remembered.
        /// </summary>
        public static bool IsAmazon()
        {
            if (!isAmazon.HasValue)
            {
                AndroidJavaClass build = new AndroidJavaClass("android.os.Build");
                isAmazon = build.GetStatic<string>("MANUFACTURER") == "Amazon";
            }
            return isAmazon.Value;
        }
    }
}
