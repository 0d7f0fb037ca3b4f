/*
 * Exposes a readable and writable spawn name for spawner definitions.
 */
namespace SimCity
{
	public interface IProtoSpawner
	{
		string spawnName { get ; set ; }
	}
}
