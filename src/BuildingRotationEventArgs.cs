using System;

/// <summary>
/// Sent by BuildingRotation.Changed: the rotation that changed.
/// </summary>
public class BuildingRotationEventArgs : EventArgs
{
	public BuildingRotation Rotation { get; private set; }

	public BuildingRotationEventArgs(BuildingRotation rotation)
	{
		Rotation = rotation;
	}
}
