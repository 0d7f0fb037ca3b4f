/*
 * Gives scene-wide access through SVSingleton to four GameObject references.
 */
using UnityEngine;

public class GuitarPicks : MonoBehaviour
{
	public static GuitarPicks Instance
	{
		get { return SVSingleton<GuitarPicks>.Get(); }
	}
	
	public GameObject warning;
	public GameObject friendProfile;
	public GameObject peep;
	public GameObject peepTweet;
}
