using UnityEngine;
using Xunit;

public class RenderingTests
{
	[Fact]
	public void TheRenderingPartsRunOnTheirPrefabs()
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

			// The idle factory's sleep effect is drawn by a particle batch.
			ParticleBatchComponent zzz = Object.FindObjectOfType<ParticleBatchComponent>();
			Assert.NotNull(zzz);
			Assert.NotNull(zzz.parentBatch);

			// The buildings' meshes go to the board's mesh merger (blank art makes empty merged meshes).
			MeshMergeObject house = GameObject.Find("House_L1").GetComponentInChildren<MeshMergeObject>();
			Assert.True(house.Merging);

			// Peeps are tinted with a palette of the library and get a blob shadow.
			game.Run("wait 40");
			Peep peep = Object.FindObjectOfType<Peep>();
			Assert.True(peep.GetComponent<ColorTintingComponent>().IsTintable);
			Assert.NotNull(peep.GetComponent<BlobShadow>());
		}
	}
}
