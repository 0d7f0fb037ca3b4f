// The cloud-sync conflict rules (SVCloudSyncV3DefaultConflictResolver) a host run cannot bring about (saves changed
// by an administrator or needing a newer app, a lost upload reply), as the booted game runs them: the resolver the
// startup created, given this device's save and a cloud save of the same player. CloudSyncTests runs the rest from
// the host.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Code = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode;

public sealed class BootedGame : IDisposable
{
	public readonly InProcessGame Game = new InProcessGame(HostRun.NewDataFolder());

	public void Dispose()
	{
		Game.Dispose();
	}
}

public class ConflictResolverTests : IClassFixture<BootedGame>
{
	// This device is the booted game's (its id is read when a save is made).
	private const string kThisDevice = "this-device";

	private readonly BootedGame _booted;

	public ConflictResolverTests(BootedGame booted)
	{
		_booted = booted;
	}

	// A save as the game writes it: MetaData with its cloud-sync info (history and save counts per device).
	private static byte[] Save(int coins, long adminCounter = 0, long requiredAppVersion = 0, params (string device, string revision, int count)[] history)
	{
		List<object> historyKeys = new List<object>(), historyValues = new List<object>(), countKeys = new List<object>(), countValues = new List<object>();
		foreach (var entry in history)
		{
			string device = entry.device == kThisDevice ? SystemInfo.deviceUniqueIdentifier : entry.device;
			historyKeys.Add(device);
			historyValues.Add(entry.revision);
			countKeys.Add(device);
			countValues.Add(" " + entry.count);
		}
		Dictionary<string, object> info = new Dictionary<string, object>
		{
			{ "AdminModificationCounter", adminCounter }, { "RequiredAppVersion", requiredAppVersion }, { "RequiredDlcVersion", 0 },
			{ "COPPAFlag", false }, { "UniqueID", null },
			{ "SaveHistoryKeys", historyKeys }, { "SaveHistoryValues", historyValues }, { "SaveCountKeys", countKeys }, { "SaveCountValues", countValues },
		};
		Dictionary<string, object> blob = new Dictionary<string, object>
		{
			{ "MetaData", new Dictionary<string, object> { { "Details", new Dictionary<string, object> { { "Coins", coins } } }, { "CloudSyncInfo", info } } },
			{ "Components", new Dictionary<string, object>() },
		};
		return new SVBlobIO("UserBlob", true).Compress(Wellezo.Core.UnityUtil.Json.Serialize(blob));
	}

	private SVCloudSyncV3ConflictResolutionResults Resolve(byte[] local, byte[] remote)
	{
		SVCloudSyncV3ConflictResolutionResults results = null;
		UnityEngine.Object.FindObjectOfType<SVCloudSyncV3DefaultConflictResolver>().ResolveConflict(local, remote, () => new CityCloudSyncBlobInfo(), r => results = r);
		for (int frame = 0; results == null && frame < 30; frame++)
		{
			EngineLoop.Frame();
		}
		Assert.NotNull(results);
		return results;
	}

	// Each case: this device's save, the cloud save, whether the cloud save is taken, the rule that decided.
	public static IEnumerable<object[]> DecidedCases()
	{
		// A cloud save changed by an administrator wins; one older than this device's admin change loses.
		yield return Case(() => Save(100), () => Save(200, adminCounter: 1), true, Code.CSAdminModifiedOrCheater);
		yield return Case(() => Save(100, adminCounter: 1), () => Save(200), false, Code.DeveloperModified);
		// The same history on both sides: keep this device's save.
		yield return Case(() => Save(100, history: (kThisDevice, "a", 2)), () => Save(200, history: (kThisDevice, "a", 2)), false, Code.AutoResolve_Local_SameHistory);
		// The cloud holds this device's earlier upload, and only this device saved since: keep its save.
		yield return Case(() => Save(100, history: (kThisDevice, "b", 3)), () => Save(200, history: (kThisDevice, "a", 2)), false, Code.AutoResolve_Local_GreaterSaveCount);
	}

	// The saves are made when the case runs, in the booted game.
	private static object[] Case(Func<byte[]> local, Func<byte[]> remote, bool takeRemote, Code code)
	{
		return new object[] { code, local, remote, takeRemote };
	}

	[Theory]
	[MemberData(nameof(DecidedCases))]
	public void TheRulesPickTheSaveWhenTheyCanDecide(Code rule, Func<byte[]> local, Func<byte[]> remote, bool takeRemote)
	{
		SVCloudSyncV3ConflictResolutionResults results = Resolve(local(), remote());
		Assert.Equal(rule, results.DebugResultCode);
		Assert.True(results.ConflictResolved);
		Assert.Equal(takeRemote, results.TakeRemoteBlob);
	}

	[Fact]
	public void ACloudSaveThisBuildCannotOpenIsNotTakenAndThePlayerIsToldToUpdate()
	{
		SVCloudSyncV3ConflictResolutionResults results = null;
		UnityEngine.Object.FindObjectOfType<SVCloudSyncV3DefaultConflictResolver>().ResolveConflict(Save(100), Save(200, requiredAppVersion: WellezoConstants.AppVersionRequiredByCloudSync + 1), () => new CityCloudSyncBlobInfo(), r => results = r);
		_booted.Game.Run("wait 1");
		Assert.Null(results);

		Assert.Contains("label Title \"SystemMessage_ForceUpgrade_Title\"", _booted.Game.Screen());
		_booted.Game.Run("tap Button0", "wait 1");
		Assert.NotNull(results);
		Assert.False(results.TakeRemoteBlob);
		Assert.Equal(Code.RequiredAppUpdate, results.DebugResultCode);
	}

	[Fact]
	public void ACloudSaveThatCannotBeReadBesideASaveWithoutHistoryLetsThePlayerChoose()
	{
		SVCloudSyncV3ConflictResolutionResults results = null;
		UnityEngine.Object.FindObjectOfType<SVCloudSyncV3DefaultConflictResolver>().ResolveConflict(Save(100), new byte[] { 1, 2, 3 }, () => new CityCloudSyncBlobInfo(), r => results = r);
		_booted.Game.Run("wait 1");
		Assert.Contains("dialog CloudSyncDialog", _booted.Game.Screen());
		_booted.Game.Run("tap LocalButton", "wait 1");
		Assert.NotNull(results);
		Assert.False(results.TakeRemoteBlob);
		Assert.Equal(Code.ManualResolve, results.DebugResultCode);
	}
}
