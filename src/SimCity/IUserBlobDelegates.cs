/*
 * Callback receiving the level manager and the ProtoLevel involved in a level-up.
 */
namespace SimCity
{
	public delegate void LevelUpHandler(SVLevelManager levelManager, ProtoLevel protoLevel);
}
