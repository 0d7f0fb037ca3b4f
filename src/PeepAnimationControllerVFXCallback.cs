/*
 * Handles the VFX events written by PeepAnimationController. A trigger spawns the prefab at a
 * named joint and records it under the tag "VFXTag" plus the event's index in a parent controller.
 * A cancel with the same index builds the same tag, finds those objects and hands them to the
 * controller's delayed destroy.
 */
using UnityEngine;

public class PeepAnimationControllerVFXCallback : MonoBehaviour
{
	public void PeepAnimationControllerTriggerVFXCallback(AnimationEvent ae)
	{
		string attachmentJointName = ae.stringParameter;
		UnityEngine.Object vfxPrefab = ae.objectReferenceParameter;
		
		Transform targetJoint = UIHelper.FindInChildren(transform, attachmentJointName);
		if (targetJoint == null)
		{
			Debug.LogError("AnimationVFX:  No joint on " + this.gameObject.name + " found with name " + attachmentJointName);
			return;
		}
		
		GameObject newVFX = GameObject.Instantiate(vfxPrefab) as GameObject;
		
		if(newVFX != null)
		{
			Transform vfxTransform = newVFX.transform;
			vfxTransform.parent = targetJoint;
			vfxTransform.localPosition = Vector3.zero;
			vfxTransform.localRotation = Quaternion.identity;
		}
		
		
		// GetComponentsInParent includes this object. Only the first controller without this tag
		// stores the effect, and if every controller already has the tag, the new effect is not
		// recorded.
		PeepAnimationController[] controllers = gameObject.GetComponentsInParent<PeepAnimationController>();
		foreach (PeepAnimationController pac in controllers)
		{
			if (pac != null && pac._currentMappingVFXGameObjects != null && ! pac._currentMappingVFXGameObjects.ContainsKey(MakeTag(ae)))
			{
				pac._currentMappingVFXGameObjects.Add(MakeTag(ae), GetChildren(newVFX));
				break;
			}
		}
	}

	/// <summary>
	/// The result includes the object itself, since GetComponentsInChildren includes the root.
	/// </summary>
	private GameObject[] GetChildren(GameObject go)
	{
		Transform[] children = go.GetComponentsInChildren<Transform>();
		GameObject[] gos = new GameObject[children.Length];
		for (int i = 0; i < children.Length; i++)
		{
			gos[i] = children[i].gameObject;
		}
		
		return gos;
	}

	string MakeTag(AnimationEvent ae)
	{
		return "VFXTag" + ae.intParameter;
	}

	public void PeepAnimationControllerCancelVFXCallback(AnimationEvent ae)
	{
		string key = MakeTag(ae);

		PeepAnimationController[] controllers = gameObject.GetComponentsInParent<PeepAnimationController>();
		foreach (PeepAnimationController pac in controllers)
		{
			if (pac._currentMappingVFXGameObjects.ContainsKey(key))
			{
				foreach (GameObject psgo in pac._currentMappingVFXGameObjects[key])
				{
					pac.DelayedDestroyVFX(psgo);
				}
				
				pac._currentMappingVFXGameObjects[key] = null;
				pac._currentMappingVFXGameObjects.Remove(key);
			}
			else if(pac._currentMappingVFXGameObjects.Count > 0)
			{
				// Logs only when this controller holds other effects but not this tag. A
				// controller with no effects stays silent.
				Debug.LogError("Can't find animation VFX object to destroy!");
			}
		}
	}
}
