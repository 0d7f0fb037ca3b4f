// Sign-in from the host: a device that plays player A signs in with player B's key (B started a city elsewhere), and
// the player chooses whose city to keep.
using System.Collections.Generic;
using Xunit;

public class SignInTests
{
	private string _device;
	private string _playerA;
	private string _playerB;
	private int _coinsA;
	private int _coinsB;

	public SignInTests()
	{
		// This device plays player A, who has started an order.
		_device = HostRun.NewDataFolder();
		string ordered = HostRun.Start(_device,
			"tap Factory_L1", "wait 1", "screen",
			"tap ProductionOrderOption_Order_Goods_Small", "wait 1", "screen",
			"quit").Screens()[1];
		_coinsA = HostRun.Hud(ordered, "Coins");
		_playerA = DataFolder.GetPref(_device, "SVGameManager.PlayerId");

		// Player B starts a city elsewhere; then this device signs in with B's key.
		string elsewhere = HostRun.NewDataFolder();
		DataFolder.ShareServers(_device, elsewhere);
		_coinsB = HostRun.Hud(HostRun.Start(elsewhere, "screen", "quit").Screens()[0], "Coins");
		_playerB = DataFolder.GetPref(elsewhere, "SVGameManager.PlayerId");
		Assert.NotEqual(_playerA, _playerB);
		Assert.NotEqual(_coinsA, _coinsB);
		DataFolder.ShareServers(elsewhere, _device);
		DataFolder.SetPref(_device, "WellezoUserKey", DataFolder.GetPref(elsewhere, "WellezoUserKey"));
	}

	[Fact]
	public void KeepingThisDevicesCityTakesTypingDeleteAndBindsTheKeyToItsPlayer()
	{
		HostRun run = HostRun.Start(_device,
			"screen", "tap LocalButton", "screen",
			// A wrong word leads back to the choice.
			"type DeleteInput keep", "tap ConfirmButton", "screen",
			"tap LocalButton", "screen",
			// The word's case is ignored.
			"type DeleteInput delete", "tap ConfirmButton", "wait 2", "screen",
			"quit");
		List<string> screens = run.Screens();
		Assert.Contains("dialog AuthBlobChoiceDialog", screens[0]);
		Assert.Contains("dialog AuthBlobDeleteConfirmDialog", screens[1]);
		Assert.Contains("dialog AuthBlobChoiceDialog", screens[2]);
		Assert.Contains("dialog AuthBlobDeleteConfirmDialog", screens[3]);
		Assert.DoesNotContain("dialog AuthBlob", screens[4]);
		Assert.Equal(_coinsA, HostRun.Hud(screens[4], "Coins"));
		Assert.Contains("signed in as player " + _playerA, run.Log);

		// B's key now signs this device in as A, without asking.
		HostRun next = HostRun.Start(_device, "screen", "quit");
		Assert.DoesNotContain("dialog AuthBlob", next.Screens()[0]);
		Assert.Contains("signed in as player " + _playerA, next.Log);
		Assert.Equal(_coinsA, SavedCity.Detail(_device, "Coins"));
	}

	[Fact]
	public void ChoosingTheOtherCityBringsItOntoThisDevice()
	{
		HostRun run = HostRun.Start(_device, "screen", "tap RemoteButton", "wait 2", "screen", "quit");
		List<string> screens = run.Screens();
		Assert.Contains("dialog AuthBlobChoiceDialog", screens[0]);
		Assert.DoesNotContain("dialog AuthBlob", screens[1]);
		Assert.Equal(_coinsB, HostRun.Hud(screens[1], "Coins"));
		Assert.Contains("signed in as player " + _playerB, run.Log);
		Assert.Equal(_playerB, DataFolder.GetPref(_device, "SVGameManager.PlayerId"));
		Assert.Equal(_coinsB, SavedCity.Detail(_device, "Coins"));
	}
}
