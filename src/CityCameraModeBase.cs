/// <summary>
/// The base of the city camera's own modes; CityCam is the city camera it drives.
/// </summary>
public class CityCameraModeBase : SVCameraMode
{
	public CityCameraController CityCam
	{
		get { return _cameraController as CityCameraController; }
	}
}
