/*
 * Caches the GameObject's Animation at Awake and holds three sprite slots for building
 * visualization.
 */
using UnityEngine;

public class BuildingVisualizationPrefabHolder : MonoBehaviour
{
    public UISprite sprite1;
	public UISprite sprite2;
	public UISprite sprite3;
	
	private Animation _animation;
	
    public Animation AnimationComponent { get {return _animation;} }
    private void Awake()
    {
        _animation = gameObject.GetComponent<Animation>();        
    }
}
