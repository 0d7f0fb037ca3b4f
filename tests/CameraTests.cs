// The city camera: a one-finger drag pans, a tapped building is centred and a two-finger pinch zooms (from the host),
// and the view stays on the board.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class CameraTests
{
	private static Vector2 At(string screen, string name)
	{
		Match match = Regex.Match(screen, "world " + name + @" \S+ at \((\d+),(\d+)\)");
		Assert.True(match.Success, name + "\n" + screen);
		return new Vector2(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value));
	}

	[Fact]
	public void TheCameraPansWithTheFingerCentresATappedBuildingAndZoomsWithAPinch()
	{
		HostRun run = HostRun.Start(HostRun.NewDataFolder(), "wait 1", "screen", "drag 640 360 540 400", "wait 1", "screen",
			"tap Factory_L1", "wait 2", "screen", "tap CloseButton", "wait 1", "screen", "pinch 640 360 80 120", "wait 1", "screen", "quit");
		List<string> screens = run.Screens();
		Vector2 panned = At(screens[1], "House_L1") - At(screens[0], "House_L1");
		Assert.InRange(panned.x, -105f, -95f);
		Assert.InRange(panned.y, 35f, 45f);

		// The factory opens its dialog and the camera moves to put it in the middle.
		Vector2 factory = At(screens[2], "Factory_L1");
		Assert.InRange(factory.x, 638f, 642f);
		Assert.InRange(factory.y, 358f, 362f);

		// Spreading the fingers brings the buildings apart on screen.
		float gap = At(screens[3], "Factory_L1").x - At(screens[3], "House_L1").x;
		float zoomed = At(screens[4], "Factory_L1").x - At(screens[4], "House_L1").x;
		Assert.True(zoomed > gap * 1.1f, gap + " -> " + zoomed);
	}

	[Fact]
	public void HoweverFarThePlayerDragsTheCameraLooksAtNoPointOffTheBoardsFarCorner()
	{
		using (InProcessGame game = new InProcessGame(HostRun.NewDataFolder()))
		{
			for (int i = 0; i < 8; i++)
			{
				game.Run("drag 1200 700 80 20", "wait 0.5");
			}
			CityCameraController camera = CityCameraController.MainGameCamera;
			float edgeX = SVObstructionManager.ObstructionToIso(SVObstructionManager.WORLD_MAX_EDGE_X + 1);
			float edgeZ = SVObstructionManager.ObstructionToIso(SVObstructionManager.WORLD_MAX_EDGE_Y + 1);
			Assert.Equal(edgeX, camera.focus.x, 2);
			Assert.Equal(edgeZ, camera.focus.z, 2);
		}
	}
}
