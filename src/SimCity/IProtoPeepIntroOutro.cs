/*
 * Describes how a peep enters and leaves: archetype, prefab, start locator, street flags and
 * fades; only startLocator is read-only.
 */
using ProtoBuf;

namespace SimCity
{
	public interface IProtoPeepIntroOutro
	{
		string peepArchetype { get ; set ; }

		string peepPrefabName { get ; set ; }

		string startLocator { get ; }

		bool fromStreet { get ; set ; }

		bool toStreet { get ; set ; }

		bool fadesIn { get ; set ; }

		bool fadesOut { get ; set ; }
	}
}
