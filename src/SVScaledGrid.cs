using UnityEngine;
using System;

/// <summary>
/// Simple script to make a list or row of items scale themselves based on how far they are from a given center.
/// </summary>
public class SVScaledGrid : MonoBehaviour
{
	public GameObject Anchor;
	public GameObject Grid;
	public Transform Center;
	public bool Looping = false;
					
	public bool Horizontal = true;
	public float CellWidth = 88f;
	public float RampWidth = 300f;
	public float Radius = 0f; 
	public float YOffset = .15f; 
	
	/// <summary>
	/// Scale falls off linearly with the distance from Anchor along the grid axis, clamped to [0.1,
	/// 1]. With RampWidth 300, a distance of 150 gives 0.5, and anything at 270 or beyond gives
	/// 0.1.
	/// </summary>
	float CalculateScale(Transform t)
	{
		float dist; 
		if(Horizontal)
		{
			Vector3 local = Anchor.transform.InverseTransformPoint(t.position);
			dist = local.x;
		}
		else
		{
			Vector3 local = Anchor.transform.InverseTransformPoint(t.position);
			dist = local.y;
		}
		
		dist /= RampWidth;
		dist = Math.Abs(dist);
		dist = 1f - dist;
		if(dist > 1) dist = 1f;
		if(dist < .1f) dist = .1f;
		
		return dist;
	}
	
	void LateUpdate()
	{
		if(Anchor == null || Grid == null) return;
		if(Grid.transform.childCount < 1) return;
		
		// The best way to do this is to calculate the scale from the parent position to the anchor
		// Then adjust the positions based on that
		Transform[] c = new Transform[Grid.transform.childCount];
		float[] sizes = new float[Grid.transform.childCount];
		
		int count = 0;
		int center = 0;
		float biggestScale = 0f;
		foreach(Transform child in Grid.transform)
		{
			// Get the scaled value
			float s = CalculateScale(child);
			child.localScale = new Vector3(s, s, 1);
			
			// Update the offset
			Vector3 position = child.position;
			// The cross axis is forced to YOffset in world space, not local space.
			position.x = (Horizontal) ? position.x : YOffset;
			position.y = (Horizontal) ? YOffset : position.y;
			child.position = position;
			
			c[count] = child;
			sizes[count] = (Horizontal)? child.localScale.x : child.localScale.y;
			
			// Use the biggest scale to determine where to center it
			if(s > biggestScale)
			{
				biggestScale = s;
				center = count;
			}
			
			count++;
		}
		
		// Adjacent centres are CellWidth/2 times the sum of their two scales apart. With CellWidth
		// 88, scales 1 and 0.5 give 66.
		Vector3 direction = CellWidth*0.5f*((Horizontal) ? new Vector3(1, 0, 0) : new Vector3(0, 1, 0));
		
		if(!Looping)
		{
			for(int i = center+1; i < Grid.transform.childCount; i++)
			{
				c[i].localPosition = c[i-1].localPosition + direction*(sizes[i]+sizes[i-1]);
			}
			
			for(int i = center-1; i >= 0; i--)
			{
				c[i].localPosition = c[i+1].localPosition - direction*(sizes[i]+sizes[i+1]);
			}
		}
		else
		{
			// Modify this if you want to see more than half a circle
			int max = Grid.transform.childCount;
			// Each side gets fewer than half the children. With 5 children and centre 0, only
			// child 1 is placed forward and only child 4 backward. The others keep their previous
			// positions.
			int half = max >> 1;
			for(int i = center+1; i < center+half; i++)
			{
				c[i%max].localPosition = c[(i-1)%max].localPosition + direction*(sizes[i%max]+sizes[(i-1)%max]);
			}
			
			for(int i = center+max-1; i >= center+max-half; i--)
			{
				c[i%max].localPosition = c[(i+1)%max].localPosition - direction*(sizes[i%max]+sizes[(i+1)%max]);
			}
		}
		
		// Distrubute them based on a circle
		if(Center != null)
		{
			// Lifts each child to sqrt(Radius² − x²) in Center's space, so x 0 sits at Radius and
			// children beyond Radius sit at 0.
			if(Horizontal)
			{
				for(int i = 0; i < Grid.transform.childCount; i++)
				{
					Vector3 relative = Center.InverseTransformPoint(c[i].position);
					float root = Radius*Radius - relative.x*relative.x;
					float x = (root < 0)? 0f : Mathf.Sqrt(root);
					c[i].position = Center.TransformPoint(new Vector3(relative.x, x, relative.z))+new Vector3(0, YOffset, 0);
				}
			}
			else
			{
				for(int i = 0; i < Grid.transform.childCount; i++)
				{
					Vector3 relative = Center.InverseTransformPoint(c[i].position);
					float root = Radius*Radius - relative.y*relative.y;
					float y = (root < 0)? 0f : Mathf.Sqrt(root);
					c[i].position = Center.TransformPoint(new Vector3(y, relative.y, relative.z))+new Vector3(YOffset, 0, 0);
				}
			}
		}
	}
}
