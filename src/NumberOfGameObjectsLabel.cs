using UnityEngine;

public class NumberOfGameObjectsLabel : MonoBehaviour 
{
	public UILabel label;
	
	// Use this for initialization
	void Start () 
	{
		label.enabled = false;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// FindObjectsOfType searches the whole scene each frame, so the count only runs while the
		// label is enabled. Start disables it.
		if(label.enabled)
		{
			GameObject[] all = FindObjectsOfType(typeof(GameObject)) as GameObject[];
			int count = all.Length - 1;
			label.text = "Object count: " + count.ToString();
		}
	}
}
