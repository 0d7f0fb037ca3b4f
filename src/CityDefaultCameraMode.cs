/// <summary>
/// The city camera's play mode: pan, zoom, turn and tilt as the player's gestures ask, within the
/// world's bounds.
/// </summary>
public class CityDefaultCameraMode : CityCameraModeBase
{
	public void Awake()
	{
		OnAwake();
		_id = "city_default";
	}
}
