using UnityEngine;
using Xunit;

public class RenderingTests
{
	[Fact]
	public void TheMainCamerasRalraVioCameraIsCurrentForTheCloudsAndModels()
	{
		using (InProcessGame game = new InProcessGame(HostRun.NewDataFolder()))
		{
			game.Run("wait 1");
			RalraVioCamera camera = RalraVioCamera.Current;
			Assert.NotNull(camera);
			Assert.Same(Camera.main.GetComponent<RalraVioCamera>(), camera);
			Assert.NotNull(camera.ShadowTexture);
			// The clouds, drawn after the main camera, take the shadow colour of the current camera.
			Assert.Same(Camera.main.GetComponent<RalraVioCloudsController>(), RalraVioCloudsController.Current);
			Assert.Equal(camera.cameraSettings.shadowColor, RalraVioCloudsController.Current.cloudsColor);
		}
	}
}
