/*
 * Tracks the player's total purchase spend and last purchase time, and routes support requests
 * either to the Helpshift SDK or to a web page. Purchase events add to the two totals, which are
 * saved and restored through the user blob callbacks under the keys "totalSpent" and
 * "lastTransactionTimestamp". OpenTroubleshooting first checks connectivity and then picks a path
 * through CanUseHelpshiftSdk. The SDK path sends tags and ticket metadata built from those totals
 * before showing the FAQs. The web path fills _deviceData, flattens it into a slash-delimited
 * string, transforms it with EncryptURL and appends it to a configured link.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Helpshift;
using Wellezo.Core.UnityUtil;
using Wellezo.Payments.IAP;
using Wellezo.Dravalin;

public class CustomerSupportManager : MonoBehaviour, IUserBlobCallbacksBase, IUserBlobCallbacks2
{
    // private properties
    private HelpshiftSdk _helpshiftsupport;
    /// <summary>
    /// Null until GetDeviceData first runs; after that it is reused and overwritten key by key, so
    /// ConstructQueryString always sees the same key set.
    /// </summary>
    private Dictionary<string, object> _deviceData;


    // Public properties
    public static CustomerSupportManager Instance
    {
        get { return SVSingleton<CustomerSupportManager>.Get(); }
    }
    /// <summary>
    /// Running sum of purchase prices, persisted in the user blob; any value above zero adds the
    /// payer tag and sets the "payer" device flag.
    /// </summary>
    public double TotalHCSpend { get; private set; }
    /// <summary>
    /// Unix time of the last completed purchase; 0 means none, which AddUserData reports as
    /// "never".
    /// </summary>
    public long LastHCSpendTimestamp { get; private set; }


    // Component method -- gets called as soon as gameobject in unity scene is active -- Scene object in unity
    public void Awake()
    {
        // register with user blob manager
        SVGameManager.Instance.RegisterComponentForUserBlob(this);

        // make sure the game isn't shutting down
        if (Locator<IInAppPurchaseLocator>.Instance != null &&
            Locator<IInAppPurchaseLocator>.Instance.InAppPurchase != null)
        {
            // Without this subscription, purchases would never reach TotalHCSpend; OnDestroy
            // removes the same handler.
            Locator<IInAppPurchaseLocator>.Instance.InAppPurchase.OnPurchaseCompleted += HandleOnPurchaseCompleted;
        }
    }

    private void Start()
    {
        InitializeHelpshift();
    }
    private void OnDestroy()
    {
        // make sure the game isn't shutting down
        if (Locator<IInAppPurchaseLocator>.Instance != null &&
            Locator<IInAppPurchaseLocator>.Instance.InAppPurchase != null)
        {
            Locator<IInAppPurchaseLocator>.Instance.InAppPurchase.OnPurchaseCompleted -= HandleOnPurchaseCompleted;
        }
    }

    /// <summary>
    /// Each lookup falls back to the current property value, so a blob without these keys leaves
    /// the totals unchanged. The key strings must match those written in GetBlobDataToSave.
    /// </summary>
    public void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
    {
        TotalHCSpend = membersAndValues.GetOrDefaultDouble("totalSpent", TotalHCSpend);
        LastHCSpendTimestamp = membersAndValues.GetOrDefaultInt64("lastTransactionTimestamp", LastHCSpendTimestamp);
    }
    public BlobSaveDictionary GetBlobDataToSave()
    {
        var blob = new BlobSaveDictionary();
        blob.Add("totalSpent", TotalHCSpend);
        blob.Add("lastTransactionTimestamp", LastHCSpendTimestamp);

        return blob;
    }

    // logic function to determine if we can use the helpshift SDK
    private bool CanUseHelpshiftSdk()
    {
        // used to determine if device has enough memory to run helpshift to avoid crashes of unity
        int helpshiftSdkMinMemory = (int)SVProtoDatabase.GetSetting("HelpshiftSdkMinMemory");

        // send it to helpshift, otherwise send them to the web support site
        return (SVZRuntime.GetOrDefault("HelpshiftEnabled", true) &&
            (SystemInfo.systemMemorySize > helpshiftSdkMinMemory || !SVZRuntime.GetOrDefault("CSWebsiteEnabled", true)));
    }

    // events
    private void HandleOnPurchaseCompleted(object sender, TransactionEventArgs e)
    {
        try
        {
            // The item's price amount is added as-is, with no currency conversion, and the updated
            // totals are saved right away.
            TotalHCSpend += Convert.ToDouble(e.Transaction.PurchasableItem.PriceAmount);
            LastHCSpendTimestamp = SVTime.CurrentUnix();
            SVGameManager.RequestSaveUserBlob();
        }
        catch (Exception ex)
        {
            // Any failure while reading the transaction is logged here, so it does not propagate
            // into the purchase event's raiser.
            Debug.LogError("CustomerSupportManager.HandleOnPurchaseCompleted error:" + ex.ToString());
        }
    }

    // methods
    private void InitializeHelpshift()
    {
        // do not go through helpshift sdk if the helpshift feature is down or puts game at risk
        if (!CanUseHelpshiftSdk())
            return; // so we go through our own website

        // initialize the helpshift plugin
        _helpshiftsupport = HelpshiftSdk.getInstance();

        // initialize the helpshift object
        _helpshiftsupport.install(WellezoConstants.HelpshiftApiKey,
            WellezoConstants.HelpshiftDomainName,
            WellezoConstants.HelpshiftAppId);

        // to clear any data that may exist in helpshift's memory from before
        _helpshiftsupport.login(null, null, null);

        // initialize the language
        SetHelpshiftLanguage(ZLocManager.Instance.Locale);
    }
    public void SetHelpshiftLanguage(string languageCode)
    {
        // Expects InitializeHelpshift to have created the SDK instance first; before that
        // _helpshiftsupport is null.
        _helpshiftsupport.setSDKLanguage(languageCode);
    }
    public void OpenTroubleshooting()
    {

        // No support path is attempted offline; the user only sees a localized error dialog.
        if (!SocialManager.FastConnectivityCheck())
        {
            // let the user know that we need to be connected to use the troubleshooting dialog
            SVGenericDialog.OpenLocalized("NeighborBar_LoginError_Generic", "NeighborBar_LoginError_Body", "OK", null, null);
            return;
        }

        // start to make sure the helpshift sdk hasn't been disabled
        if (CanUseHelpshiftSdk())
        {
            ShowHelpshiftFaqs();
        }
        else if (SVZRuntime.GetOrDefault("CSWebsiteEnabled", true) == false)
        {
            // the live website feature is off, so only the plain
            // troubleshooting link is opened, without any device data
            string linkForTroubleshooting = SVZRuntime.GetOrDefault("LinkTroubleshootingWeb",
                "http://support.gamestudio.example/app/home/cs2/");
            if (!string.IsNullOrEmpty(linkForTroubleshooting))
            {
                Application.OpenURL(linkForTroubleshooting);
            }
        }
        else // send them to the website, since helpshift is disabled
        {
            // Reached when the website is enabled and the SDK is ruled out, either by the
            // HelpshiftEnabled flag or by low memory.
            string linkForTroubleshooting = SVZRuntime.GetOrDefault("LinkTroubleshootingWeb", "http://support.gamestudio.example/app/home/cs2/");
            // gather the data that helpshift would have sent on our behalf
            GetDeviceData();
            linkForTroubleshooting += ConstructQueryString();
            // add the language to the link
            linkForTroubleshooting += "&locale=" + (ZLocManager.Instance != null ? ZLocManager.Instance.Locale : "en_US");
            Application.OpenURL(linkForTroubleshooting);
        }
    }
    private void ShowHelpshiftFaqs()
    {
        // just safe exception handling that we didn't have helpshift
        // not initialized before we attempted to access it
        if (_helpshiftsupport == null)
        {
            // Covers the case where Start skipped installation; if CanUseHelpshiftSdk is still
            // false, the instance stays null and the FAQs are not shown.
            InitializeHelpshift();

            if (_helpshiftsupport == null)
            {
                Debug.LogError("Failed to initialize helpshift");
                return;
            }

            // initialize the language
            SetHelpshiftLanguage(ZLocManager.Instance.Locale);
        }

        // parameter that gets sent to the helpshift sdk before
        // opening
        Dictionary<string, System.Object> ticketMetaData = new Dictionary<string, object>();

        //Initializing tags
        List<string> tags = new List<string>();

        //Adding new tags
        tags.Add("cityville_mobile");
        tags.Add("android");

        // The payer tag depends only on the persisted spend total, so it survives restarts through
        // the user blob.
        if (TotalHCSpend > 0)
            tags.Add("city_payer");

        ticketMetaData.Add("hs-tags", tags.ToArray());

        // Identifying the user (Optional)
        SocialManager socialManager = SocialManager.Instance;
        string host_id = WellezoConvert.ToStringInvariant(SVGameManager.PlayerID);
        string user_name = socialManager != null && socialManager.PlayerName != null ? socialManager.PlayerName : string.Empty; ;

        // The player name comes from SocialManager, or is empty when none is available; the email
        // is always sent empty.
        _helpshiftsupport.setNameAndEmail(user_name, string.Empty);
        _helpshiftsupport.setUserIdentifier(host_id);

        AddUserData(ticketMetaData);

        // update meta data
        _helpshiftsupport.updateMetaData(ticketMetaData);
        Dictionary<string, object> _params = new Dictionary<string, object>();

        // Sent to the SDK along with the FAQ request; the metadata above is pushed first so it is
        // already attached when a ticket is created.
        _params.Add("requireEmail", "yes");

        _helpshiftsupport.showFAQs(_params);
    }
    /// <summary>
    /// Adds player identity, purchase history, currency count and level to the metadata dictionary.
    /// Each key is added with Add, so the dictionary passed in must not already hold these keys.
    /// </summary>
    private void AddUserData(Dictionary<string, object> ticketMetaData)
    {
        SocialManager socialManager = SocialManager.Instance;
        string host_id = WellezoConvert.ToStringInvariant(SVGameManager.PlayerID);
        string user_name =
            socialManager != null && socialManager.PlayerName != null
                ? WellezoConvert.ToStringInvariant(socialManager.PlayerName) : string.Empty;

        // adding player information to the meta data in the log ticket
        ticketMetaData.Add("uid", host_id);
        ticketMetaData.Add("gameusername", user_name);

        // This line reads SocialManager.Instance directly, without the null check used for the
        // name just above.
        ticketMetaData.Add("Install Date", ProfileDialog.FormatDate(SocialManager.Instance.FirstPlayedTimestamp));
        // A timestamp of 0 means no purchase was recorded, so the text "never" is used instead of
        // a formatted date.
        ticketMetaData.Add("Last Purchase Date", LastHCSpendTimestamp != 0 ?
            ProfileDialog.FormatDate(LastHCSpendTimestamp) : "never");
        ticketMetaData.Add("Game Spend Amount", TotalHCSpend);
        ticketMetaData.Add("Premium Currency", HardCurrencyHelper.GetHCCount());
        ticketMetaData.Add("Level", SVLevelManager.Instance.Level);
        ticketMetaData.Add("ts", ProfileDialog.FormatDate(SVTime.CurrentUnix()));

    }
    private void GetDeviceData()
    {
        if (_deviceData == null)
            _deviceData = new Dictionary<string, object>();

        // get the simple strings
        SocialManager socialManager = SocialManager.Instance;
        // These fixed codes, together with the serial value below, are sent unchanged in every
        // query string.
        string layoutId = "2";
        string target = "3";
        string appType = WellezoConvert.ToStringInvariant(GetAppType());
        string deviceMake = WellezoConvert.ToStringInvariant(GetDeviceMakeID(SVPlugin.GetManufacturer()));
        string serialNumber = WellezoConvert.ToStringInvariant(24);
        string playerId = WellezoConvert.ToStringInvariant(SVGameManager.PlayerID);


        // actually setup the dictionary to be used for the device data

        _deviceData["gameid"] = WellezoConstants.AppId;
        _deviceData["sn"] = serialNumber;
        _deviceData["uid"] = playerId;
        // Falls back to "en_US" when no localization manager exists, the same fallback
        // OpenTroubleshooting uses for its locale suffix.
        _deviceData["locale"] = ZLocManager.Instance != null ? ZLocManager.Instance.Locale : "en_US";
        _deviceData["layoutid"] = layoutId;
        _deviceData["apptypeid"] = appType;
        _deviceData["gameusername"] = socialManager != null && socialManager.PlayerName != null
                                        ? socialManager.PlayerName : string.Empty;
        _deviceData["fn"] = SocialManager.Instance.PlayerName;
        _deviceData["ln"] = string.Empty;
        _deviceData["deviceid"] = WellezoConstants.DeviceName;
        _deviceData["devicemake"] = deviceMake;
        _deviceData["devicemodel"] = SVPlugin.GetModel();
        _deviceData["ts"] = WellezoConvert.ToStringInvariant(SVTime.CurrentUnix());
        _deviceData["clientos"] = SystemInfo.operatingSystem;
        _deviceData["clientosver"] = SystemInfo.operatingSystem;
        // Stored as a bool, which reaches the query string as text through ToStringInvariant.
        _deviceData["payer"] = TotalHCSpend > 0;

        // format game build version
        string buildTime = "NA";

        if (SVAssetManager.LoadedManifest != null)
        {
            // BuildTime is treated as a DateTime tick count. Slashes in the formatted date are
            // replaced with dashes because ConstructQueryString uses "/" to separate keys and
            // values.
            var dt = new DateTime(SVAssetManager.LoadedManifest.BuildTime);
            buildTime = dt.ToString();
            buildTime = buildTime.Replace("/", "-");
        }

        // The bundle version and build time are joined by a comma, for example "1.2.0,NA" when no
        // manifest is loaded.
        _deviceData["gamebuildver"] = SVPlugin.GetBundleVersion() + "," + buildTime;
        _deviceData["resolution"] = WellezoConvert.ToStringInvariant(SVUIHelper.NativeResolution.width) +
                                        "x" + WellezoConvert.ToStringInvariant(SVUIHelper.NativeResolution.height);
        _deviceData["targetid"] = target;
    }
    private static int GetAppType()
    {
        int appType = 5;
        // Starts at 5, so any client ID not listed here also yields 5; only the iPhone (3) and
        // iPad (4) change it.
        switch (WellezoConstants.ClientId)
        {
            case DRAVALINClientID.iPhone:
                appType = 3;
                break;
            case DRAVALINClientID.iPad:
                appType = 4;
                break;
            case DRAVALINClientID.AndroidPhone:
                appType = 5;
                break;
            case DRAVALINClientID.Kindle:
                appType = 5;
                break;
            case DRAVALINClientID.AndroidTablet:
                appType = 5;
                break;
        }

        return appType;
    }
    private string ConstructQueryString()
    {
        string queryString = string.Empty;

        // the device data has to exist
        if (_deviceData != null)
        {
            Dictionary<string, object>.KeyCollection keys = _deviceData.Keys;
            // Each entry becomes "key/value/", so two entries give "gameid/<id>/sn/24/" in
            // dictionary order before the transform.
            foreach (string key in keys)
            {
                queryString += key + "/" + WellezoConvert.ToStringInvariant(_deviceData[key]) + "/";
            }

            if (queryString != null)
            {
                // Every character is transformed, including the "/" separators, so the URL carries
                // one continuous encoded block.
                queryString = CustomerSupportManager.EncryptURL(queryString);
            }
        }

        return queryString;
    }
    private static Dictionary<string, int> cst;
    /// <summary>
    /// Upper-cases the manufacturer name, looks it up in a static table built on first use, and
    /// maps the table index through the switch. For example, "acer" becomes "ACER", index 0, result
    /// 1, and "Samsung" becomes index 31, result 31. Names not in the table return 40, and a null
    /// name throws on ToUpper.
    /// </summary>
    private static int GetDeviceMakeID(string deviceMake)
    {
        // 40 stands for any other manufacturer
        int result = 40;

        string key = deviceMake.ToUpper();

        if (cst == null)
        {
            // Built once per process and shared by all calls; no lock guards this lazy setup.
            cst = new Dictionary<string, int>(40);
            cst.Add("ACER", 0);
            cst.Add("APPLE", 1);
            cst.Add("ARCHOS", 2);
            cst.Add("ASUS", 3);
            cst.Add("BARNES_NOBLE", 4);
            cst.Add("BLACKBERRY", 5);
            cst.Add("CASIO", 6);
            cst.Add("COBY", 7);
            cst.Add("CRICKET", 8);
            cst.Add("DELL", 9);
            cst.Add("DORO", 10);
            cst.Add("ENTOURAGE", 11);
            cst.Add("GARMIN_ASUS", 12);
            cst.Add("HELIO", 13);
            cst.Add("HP", 14);
            cst.Add("HTC", 15);
            cst.Add("HUAWEI", 16);
            cst.Add("JITTERBUG", 17);
            cst.Add("JUST5", 18);
            cst.Add("KINPO", 19);
            cst.Add("KYOCERA", 20);
            cst.Add("LG", 21);
            cst.Add("LGE", 22);
            cst.Add("MOTOROLA", 23);
            cst.Add("MSI", 24);
            cst.Add("NOKIA", 25);
            cst.Add("PALM", 26);
            cst.Add("PANTECH_AND_CURITEL", 27);
            cst.Add("PEEK", 28);
            cst.Add("PHAROS", 29);
            cst.Add("SAGEM_WIRELESS", 30);
            cst.Add("SAMSUNG", 31);
            cst.Add("SANYO", 32);
            cst.Add("SANIM", 33);
            cst.Add("SONY", 34);
            cst.Add("SONY_ERICSSON", 35);
            cst.Add("TOSHIBA", 36);
            cst.Add("VELOCITY_MICRO", 37);
            cst.Add("VIEW_SONIC", 38);
            cst.Add("VIZIO", 39);
        }

        int keyResult;
        if (cst.TryGetValue(key, out keyResult))
        {
            switch (keyResult)
            {
                case 0: result = 1; break;
                case 1: result = 2; break;
                case 2: result = 3; break;
                case 3: result = 4; break;
                case 4: result = 5; break;
                case 5: result = 6; break;
                case 6: result = 7; break;
                case 7: result = 8; break;
                case 8: result = 9; break;
                case 9: result = 10; break;
                case 10: result = 11; break;
                case 11: result = 12; break;
                case 12: result = 13; break;
                case 13: result = 14; break;
                case 14: result = 15; break;
                case 15: result = 16; break;
                case 16: result = 17; break;
                case 17: result = 18; break;
                case 18: result = 19; break;
                case 19: result = 20; break;
                case 20: result = 21; break;
                case 21: result = 22; break;
                // LG and LGE both resolve to 22 through this mapping.
                case 22: result = 22; break;
                case 23: result = 23; break;
                case 24: result = 24; break;
                case 25: result = 25; break;
                case 26: result = 26; break;
                case 27: result = 27; break;
                case 28: result = 28; break;
                case 29: result = 29; break;
                case 30: result = 30; break;
                case 31: result = 31; break;
                case 32: result = 32; break;
                case 33: result = 33; break;
                case 34: result = 34; break;
                case 35: result = 35; break;
                case 36: result = 36; break;
                case 37: result = 37; break;
                case 38: result = 38; break;
                case 39: result = 39; break;
            }
        }

        return result;
    }

    // helper method to encrypt specific query strings
    private static string EncryptURL(string rawQueryString)
    {
        // The same fixed key string is used for every call, so the same input always gives the
        // same output.
        string key = "URL_ENCRYPTION_KEY_PLACEHOLDER";
        int keyLength = key.Length;
        string result = string.Empty;

        for (int i = 0; i < rawQueryString.Length; i++)
        {
            var keyChar = rawQueryString[i];
            var keyVal = Convert.ToInt32(keyChar);
            // For any non-negative character code, adding keyLength does not change the remainder,
            // so this is simply the code modulo the key length.
            var keyIdx = (keyVal + keyLength) % keyLength;
            var keyEqual = keyVal / keyLength;
            var c = key[keyIdx];
            // Each input character becomes one key character, prefixed by the quotient when it is
            // non-zero. With a 20-character key, '/' (code 47) gives quotient 2 and index 7,
            // producing "2" followed by key[7]; a code below 20 produces only key[code].
            if (keyEqual == 0)
            {
                result += WellezoConvert.ToStringInvariant(c);
            }
            else
            {
                result += WellezoConvert.ToStringInvariant(keyEqual) + WellezoConvert.ToStringInvariant(c);
            }
        }

        return result;
    }
}
