using UnityEngine;

/// <summary>
/// One entity of the board as SVEntitiesManager keeps it: its id, the proto it was made from and
/// its game object. OnWorld turns true once the entity has been put on the board (MoveEntity);
/// until then it is only being placed.
/// </summary>
public class SVEntity
{
	public string Id { get; private set; }
	public string ProtoId { get; set; }
	public GameObject GameObject { get; private set; }
	public bool OnWorld { get; set; }

	public SVEntity(string id, string protoId, GameObject gameObject)
	{
		Id = id;
		ProtoId = protoId;
		GameObject = gameObject;
	}
}
