using UnityEngine;
using Wellezo.Dravalin;

/// <summary>
/// Fixed settings of this game build for the maker's services and the SDKs it starts: its ids,
/// the status codes the blob storage service answers with, and the app versions that saves and
/// forced updates require.
/// </summary>
public static class WellezoConstants
{
	/// <summary>
	/// The game's id with the services; part of their URLs (".../app/{AppId}").
	/// </summary>
	public const string AppId = "1";

	/// <summary>
	/// This build runs on Android phones.
	/// </summary>
	public const DRAVALINClientID ClientId = DRAVALINClientID.AndroidPhone;

	/// <summary>
	/// Blob storage status codes: the request worked; the blob (or its CAS) does not exist; the
	/// request was refused for its credentials (an invalid CAS key or another player's id).
	/// </summary>
	public const string StorageStatusCodeSuccess = "200";
	public const string StorageStatusCodeFailure = "404";
	public const string StorageStatusCodeFailureAuth = "403";

	/// <summary>
	/// The manufacturer name Amazon devices report, which also names their store.
	/// </summary>
	public const string Amazon = "Amazon";

	/// <summary>
	/// The lowest app version whose saves this build can read, written into every save; a save
	/// that asks for a higher one makes the player update first.
	/// </summary>
	public const long AppVersionRequiredByCloudSync = 1;

	/// <summary>
	/// The app version a forced update brings the player to.
	/// </summary>
	public const long AppVersionRequiredByForcedUpdate = 1;

	/// <summary>
	/// Keys of the SDKs (support desk, deep links) and of purchase receipts. This build is not
	/// registered with those services, so they are empty and the SDK stand-ins accept them as they are.
	/// </summary>
	public const string HelpshiftApiKey = "";
	public const string HelpshiftDomainName = "";
	public const string HelpshiftAppId = "";
	public const string BranchSDK_BranchKey = "";
	public const string MecoClientReceiptKey = "";

	/// <summary>
	/// The name of this device as the support desk shows it.
	/// </summary>
	public static string DeviceName
	{
		get { return SystemInfo.deviceName; }
	}
}
