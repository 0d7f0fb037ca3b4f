using UnityEngine;

/// <summary>
/// The area-of-effect part of a building heading: while a source is set, its sprite controller
/// follows the bonus of that source's obstruction; without one it is hidden.
/// </summary>
public class BuildingHeadingAOE : MonoBehaviour
{
	[SerializeField] protected AreaOfEffectSpriteController _spriteController;

	public void SetAOESourceController(IProtoAreaOfEffect protoAoe, SVObstruction obstruction)
	{
		if (_spriteController == null)
		{
			return;
		}
		_spriteController.gameObject.SetActive(true);
		_spriteController.Init(protoAoe, obstruction);
	}

	public void RemoveAOESourceController()
	{
		if (_spriteController == null)
		{
			return;
		}
		_spriteController.Remove();
		_spriteController.gameObject.SetActive(false);
	}
}
