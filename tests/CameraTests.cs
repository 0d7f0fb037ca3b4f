// The city camera: a one-finger drag pans, a tapped building is centred, a pinch zooms (two fingers, which the
// host lacks, so in the test process) and the view stays on the board.
using UnityEngine;
using Xunit;

public class CameraTests
{
	private static Vector2 At(InProcessGame game, string name)
	{
		string screen = game.Screen();
		Vector2 at;
		Assert.True(HostScreen.TryFind(name, out at), name + "\n" + screen);
		return at;
	}

	// Two fingers spread apart from the middle of the screen by `by` pixels each, over 10 frames.
	private static void Spread(float by)
	{
		for (int i = 0; i <= 11; i++)
		{
			float gap = 40f + by * Mathf.Min(i, 10) / 10f;
			TouchPhase phase = i == 0 ? TouchPhase.Began : i == 11 ? TouchPhase.Ended : TouchPhase.Moved;
			Input.SetTouches(
				new Touch { fingerId = 0, position = new Vector2(640f - gap, 360f), phase = phase },
				new Touch { fingerId = 1, position = new Vector2(640f + gap, 360f), phase = phase });
			EngineLoop.Frame();
		}
		EngineLoop.RunFrames(30);
	}

	[Fact]
	public void TheCameraPansWithTheFingerCentresATappedBuildingZoomsWithAPinchAndStaysOnTheBoard()
	{
		using (InProcessGame game = new InProcessGame(HostRun.NewDataFolder()))
		{
			game.Run("wait 1");
			Vector2 house = At(game, "House_L1");
			game.Run("drag 640 360 540 400", "wait 1");
			Vector2 panned = At(game, "House_L1");
			Assert.InRange(panned.x - house.x, -105f, -95f);
			Assert.InRange(panned.y - house.y, 35f, 45f);

			// The factory opens its dialog and the camera moves to put it in the middle.
			game.Run("tap Factory_L1", "wait 2");
			Vector2 factory = At(game, "Factory_L1");
			Assert.InRange(factory.x, 638f, 642f);
			Assert.InRange(factory.y, 358f, 362f);
			game.Run("tap CloseButton", "wait 1");

			// Spreading the fingers brings the buildings apart on screen.
			float gap = At(game, "Factory_L1").x - At(game, "House_L1").x;
			Spread(20f);
			float zoomed = At(game, "Factory_L1").x - At(game, "House_L1").x;
			Assert.True(zoomed > gap * 1.1f, gap + " -> " + zoomed);

			// However far the player drags, the camera looks at no point off the board's far corner.
			CityCameraController camera = CityCameraController.MainGameCamera;
			for (int i = 0; i < 8; i++)
			{
				game.Run("drag 1200 700 80 20", "wait 0.5");
			}
			float edgeX = SVObstructionManager.ObstructionToIso(SVObstructionManager.WORLD_MAX_EDGE_X + 1);
			float edgeZ = SVObstructionManager.ObstructionToIso(SVObstructionManager.WORLD_MAX_EDGE_Y + 1);
			Assert.Equal(edgeX, camera.focus.x, 2);
			Assert.Equal(edgeZ, camera.focus.z, 2);
		}
	}
}
