using UnityEngine;

public class AddToGlobalPanel : MonoBehaviour
{
	public GameObject prefab;
	
	public void Start()
	{
		// spatial locaiton of object is going to be messed up here if the container panel does not have the same location as the parent.
		GameObject drop = NGUITools.AddChild(SVGuitarPickManager.Instance.PickParentPanel.gameObject, prefab);
		// The world position is used as a local position under the panel, then moved 100 units up
		// along the object's own axis.
		drop.transform.localPosition = transform.position;
		drop.transform.Translate(0, 100, 0);
	}
}
