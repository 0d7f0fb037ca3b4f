/********************************************************
 * This component should be added to any object or script
 * that has a certain special mastery that the user can gain.
 * This 'MasteryTracker' will allow the user to track their
 * mastery level and to keep tabs on the progress throughout
 * their gameplay.
 *******************************************************/

using System.Collections.Generic;
using UnityEngine;

public class MasteryTracker : MonoBehaviour, IUserBlobCallbacksBase, IUserBlobCallbacks2
{
	/// <summary>
	/// Blob key for the counter; renaming it makes existing saves restore the counter as 0.
	/// </summary>
	const string COUNTER_VALUE_KEY = "MTc";
	
	private ProtoMastery _data;
	private int _counter = 0;
	
	public void Awake()
	{		
		SVGameManager.Instance.RegisterComponentForUserBlob(this);
	}
	
	
	public void SetData( string protoID )
	{
		_data = SVProtoDatabase.GetDataByTypeAndId<ProtoMastery>( protoID );
	}
	
	
	/// <summary>
	/// Increments the counter to the next level.
	/// </summary>
	public void IncrementMasteryCounter()
	{
		_counter++;
	}
	
	
	/// <summary>
	/// Returns the current level of mastery 
	/// represented by the bucket index
	/// </summary>
	public int GetMasteryLevel()
	{
		// Returns -1 when no data is set. If no range contains the counter, the index ends at the
		// last bucket position.
		int index;
		FindMasteryBucket( out index );
		return index;
	}
	
	
	/// <summary>
	/// Returns the raw string value for the current mastery bucket.
	/// </summary>
	public string GetMasteryStringData()
	{
		int index;
		ProtoMasteryBucket protoBucket = FindMasteryBucket( out index );
		if( protoBucket != null )
			return protoBucket.stringValue;
		else
			return string.Empty;
	}
	
	
	/// <summary>
	/// Finds the mastery level based on the counter.
	/// </summary>
	/// <returns>The mastery level.</returns>
	private ProtoMasteryBucket FindMasteryBucket( out int index )
	{
		// Starts at -1 so that the first bucket reaches index 0 after the increment.
		index = -1;
		
// If the data is valid...
		if( _data != null )
		{
// Cycle through each bucket...
			foreach( ProtoMasteryBucket bucket in _data.buckets )
			{
// Keep track of the bucket index.
				index++;
				
// If the counter between the min and max...
				if( _counter >= bucket.minValue && _counter <= bucket.maxValue )
				{
// Found the mastery level, return the index.
					return bucket;
				}
			}
		}
		Debug.LogError( "Proto data not set!" );
		return null;
	}
	
	
	
#region IUserBlobCallbacks
	public BlobSaveDictionary GetBlobDataToSave()
	{
		BlobSaveDictionary data = new BlobSaveDictionary();
		data.Add(COUNTER_VALUE_KEY, _counter);
		return data;
	}

	public void RestoreFromBlobData( Dictionary<string, object> membersAndValues )
	{
		
		// A missing key restores the counter as 0.
		_counter = System.Collections.Generic.WellezoUtil.GetOrDefaultInt32(membersAndValues, COUNTER_VALUE_KEY, 0);
	}
#endregion
	
}
