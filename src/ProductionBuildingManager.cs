using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Tracks extra and parallel slot counts per building instance id, and which ids this session has
/// already handed out.
/// </summary>
public class ProductionBuildingManager : MonoBehaviour, IUserBlobCallbacksBase, IUserBlobCallbacks2
{
	public static ProductionBuildingManager Instance = null;

	private Dictionary<string, int> extraSlots = new Dictionary<string, int>();
	private HashSet<string> extraSlotsAssigned = new HashSet<string>();
	private Dictionary<string, int> parallelSlots = new Dictionary<string, int>();


	#region Public Methods

	public virtual void Awake()
	{
		// Subclasses still register for blob saving but leave Instance untouched.
		if (GetType() == typeof(ProductionBuildingManager))
		{
			ProductionBuildingManager.Instance = this;
		}

		SVGameManager.Instance.RegisterComponentForUserBlob(this);
	}

	public void ResetExtraSlots()
	{
		extraSlots.Clear();
		extraSlotsAssigned.Clear();
	}

	private string BuildInstanceId(string protoId, int which)
	{
		if (which == 0)
		{
			return protoId;
		}

		// For example, "Mill" with which 2 gives "Mill #2", and which 0 gives the bare "Mill".
		return protoId + " #" + which;
	}

	public void AddExtraSlot(string protoId,  string instanceId)
	{
		if (!string.IsNullOrEmpty(instanceId))
		{
			// Increments from the clamped count, so a stored negative value becomes 1.
			extraSlots[instanceId] = GetExtraSlots(protoId, instanceId) + 1;
		}
	}

	public int GetExtraSlots(string protoId,  string instanceId)
	{
		if (string.IsNullOrEmpty(instanceId))
		{
			return 0;
		}

		//extra slots will only be valid if the instance data is also valid.
		return Mathf.Max(0, extraSlots.GetOrDefault(instanceId, 0));
	}

	public int GetParallelSlots(string instanceId)
	{
		if (string.IsNullOrEmpty(instanceId))
		{
			return 0;
		}
		return Mathf.Max(0, parallelSlots.GetOrDefault(instanceId, 0));
	}

	public void TryInitializeParallelSlots(string protoId, string instanceId, bool isFarm = false)
	{
		if (string.IsNullOrEmpty(instanceId))
		{
			return;
		}

		if (parallelSlots.ContainsKey(instanceId))
		{
			// Farms are reset to their initial slot count every time; other buildings keep the
			// stored value.
			if(isFarm)
				parallelSlots.Remove(instanceId);
			else
				return;
		}
		
		ProtoIndustry protoIndustry = SVProtoDatabase.GetDataByTypeAndId<ProtoIndustry>(protoId);
		parallelSlots[instanceId] = protoIndustry.GetInitialSlots();
	}

	public void ClearParallelSlotsEntry(string instanceId)
	{
		if (string.IsNullOrEmpty(instanceId))
		{
			return;
		}

		if (!parallelSlots.ContainsKey(instanceId))
		{
			return;
		}

		parallelSlots.Remove(instanceId);
	}

	public string AcquireInstanceId(string protoId, string oldInstanceId)
	{
		// Reuses the old id if it is known. Otherwise it claims the unassigned id of this type
		// with the most extra slots. If there is none, it creates the next free id in the
		// sequence.
		if (SVVisitModeManager.VisitMode)
		{
			//always return fixed id when visiting!
			//they share objects since they can have at most one of each type right now
			return oldInstanceId;
		}

		//what is the situation? are we re-creating an existing building?
		if (!string.IsNullOrEmpty(oldInstanceId) && extraSlots.ContainsKey(oldInstanceId))
		{
			extraSlotsAssigned.Add(oldInstanceId);
			return oldInstanceId;
		}

		//find the extra slot with the most slots, fast/easier this way
		int highestSlots = -1;
		string instanceId = null;
		foreach (KeyValuePair<string, int> kvp in extraSlots)
		{
			//skip already assigned ids
			if (extraSlotsAssigned.Contains(kvp.Key))
			{
				continue;
			}

			//look for building type with the most slots...
			if ((kvp.Key == protoId || kvp.Key.StartsWith(protoId + " #")) && kvp.Value > highestSlots)
			{
				highestSlots = kvp.Value;
				instanceId = kvp.Key;
			}
		}

		//need to create a new instance Id since we didn't find an open slot for this type
		if (instanceId == null)
		{
			highestSlots = 0;

			//find first unique one in the sequence!

			int n=0;
			while(true)
			{
				// For example, if "Mill" and "Mill #1" exist, this yields "Mill #2".
				instanceId = BuildInstanceId(protoId, n);
				if(extraSlots.ContainsKey(instanceId))
				{
					n += 1;
					continue;
				}

				//initialize to zero (so we can find the highest one for this building type)
				extraSlots[instanceId] = 0;
				break;
			}
		}

		extraSlotsAssigned.Add(instanceId);
		return instanceId;
	}

	public void StoreInstanceId(string instanceId)
	{
		// Frees the id for reuse and keeps its slot count.
		extraSlotsAssigned.Remove(instanceId);
	}
	
	public BlobSaveDictionary GetBlobDataToSave()
	{
		BlobSaveDictionary blobSaveDictionary = new BlobSaveDictionary();
		// Keys "es" and "ps" must match RestoreFromBlobData.
		blobSaveDictionary.Add("es", new BlobSaveDictionary(extraSlots.GetEnumerator(), true));//extra slots
		blobSaveDictionary.Add("ps", new BlobSaveDictionary(parallelSlots.GetEnumerator(), true));//parallel slots
		return blobSaveDictionary;
	}
	
	
	public void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
	{
		// restore building data
		extraSlots.Clear();
		
		Dictionary<string, object> p_es = membersAndValues.GetDictionary("es") ?? new Dictionary<string, object>();
		foreach(KeyValuePair<string, object> kvp in p_es)
		{
			extraSlots[kvp.Key] = Convert.ToInt32(kvp.Value);
		}
		
		parallelSlots.Clear();
		Dictionary<string, object> p_ps = membersAndValues.GetDictionary("ps") ?? new Dictionary<string, object>();
		foreach(KeyValuePair<string, object> kvp in p_ps)
		{
			parallelSlots[kvp.Key] = Convert.ToInt32(kvp.Value);
		}

		// No id is claimed after a load, so rebuilt buildings can reclaim their saved ids.
		extraSlotsAssigned.Clear();
	}

	#endregion

}
