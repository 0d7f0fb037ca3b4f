/*
 * Each FundableItem holds a list of item costs rolled from one drop table and a paid flag, and
 * MultiFundableBuilding keeps one such item per drop table ID it is given. The building registers
 * with the game manager in Awake so its state is saved and restored through the user blob
 * callbacks. The list stays null until BuildFundableItemsList runs or a restore finds saved items,
 * and IsInitialized reports exactly that. Saving nests each item's dictionary inside a list under
 * one key, and restoring rebuilds items in the same order.
 */
using System.Collections.Generic;
using UnityEngine;

public class FundableItem
{
	private const string COSTS_KEY = "ck";
	private const string PAID_KEY = "pk";

	public List< ProtoItemAmount > _costs;
	public bool _paid;

	public FundableItem()
	{
		_costs = new List<ProtoItemAmount>();
		_paid = false;
	}
	
	public FundableItem( ProtoDropTable table )
	{
		_costs = new List<ProtoItemAmount>();
		_paid = false;
		
		// Costs are filled by rolling the table once, with no extra roll context passed.
		DropTableExtensions.RollForItems( table, null, ref _costs );
	}

	public BlobSaveDictionary Serialize()
	{
		BlobSaveDictionary data = new BlobSaveDictionary();

		// Each cost is stored in the list through ProtoItemAmount.Serialize, and Deserialize reads
		// every entry back as a string.
		if( _costs != null )
		{
			BlobSaveList costsList = new BlobSaveList();
			foreach( ProtoItemAmount cost in _costs )
			{
				costsList.Add( ProtoItemAmount.Serialize( cost ));
			}

			data.Add(COSTS_KEY, costsList);
		}

		data.Add(PAID_KEY, _paid);
		return data;
	}
		
	public void Deserialize( Dictionary<string, object> source )
	{
		_paid = System.Collections.Generic.WellezoUtil.GetNullableBoolean(source, PAID_KEY).Value;
		
		object costsListObj = null;
	
		if( source.TryGetValue( COSTS_KEY, out costsListObj ) )
		{
			List<object> costsList = costsListObj as List<object>;

			// Clearing first makes the saved costs replace any costs already held rather than
			// being appended to them.
			_costs.Clear();

			for( int i = 0; i < costsList.Count; ++i )
			{
				_costs.Add( ProtoItemAmount.Deserialize( costsList[ i ] as System.String ) );
			}
		}
	}
}

public class MultiFundableBuilding : MonoBehaviour, IUserBlobCallbacksBase, IUserBlobCallbacks2
{
	private const string FUNDABLE_ITEMS_KEY = "fic";

	private List< FundableItem > _fundableItems;

	public List<FundableItem> FundableItems
	{
		get { return _fundableItems; }
	}

	public virtual void Awake()
	{
		SVGameManager.Instance.RegisterComponentForUserBlob(this);
	}
	
	/// <summary>
	/// Iterates _fundableItems directly, so call it only once IsInitialized is true. An empty list
	/// counts as fully funded.
	/// </summary>
	public bool IsFullyFunded()
	{
		foreach( FundableItem item in _fundableItems )
		{
			if( !item._paid )
			{
				return false;
			}
		}

		return true;
	}

	public bool IsInitialized()
	{
		//if _fundableItems is null, the building needs to be given its drop tables!
		return _fundableItems != null;
	}

	/// <summary>
	/// Replaces any existing list. IDs with no matching table are logged and skipped, so three IDs
	/// with one bad one yield two items.
	/// </summary>
	public void BuildFundableItemsList( string[] dropTableIds )
	{
		_fundableItems = new List<FundableItem>();

		foreach( string id in dropTableIds )
		{
			ProtoDropTable table = SVProtoDatabase.GetDataByTypeAndId< ProtoDropTable >( id );
	
			if( table != null )
			{
				FundableItem item = new FundableItem( table );
				_fundableItems.Add( item );
			}
			else
			{
				Debug.LogError( "Invalid drop table ID");
			}
		}
	}

	public BlobSaveDictionary GetBlobDataToSave()
	{
		// Stays null when the building was never initialized, so nothing is written for it.
		BlobSaveDictionary data = null;

		if( _fundableItems != null )
		{
			data = new BlobSaveDictionary();
			BlobSaveList fundableItems = new BlobSaveList( );

			foreach( FundableItem item in _fundableItems )
			{
				fundableItems.Add( item.Serialize() );
			}

			data.Add(FUNDABLE_ITEMS_KEY, fundableItems);
		}
		return data;
	}
	
	public void RestoreFromBlobData( Dictionary<string, object> membersAndValues )
	{
		object fundableItemsListObject = null;
		// If the key is absent, _fundableItems is left as it was, so an unsaved building stays
		// uninitialized.
		if( membersAndValues.TryGetValue( FUNDABLE_ITEMS_KEY, out fundableItemsListObject ) )
		{
			List < object > fundableItemsList = fundableItemsListObject as List < object > ;

			_fundableItems = new List<FundableItem>( fundableItemsList.Count );

			for( int i = 0; i < fundableItemsList.Count; ++ i )
			{
				// Each item starts empty and takes its costs and paid flag only from the saved
				// dictionary, with no new roll.
				_fundableItems.Add( new FundableItem() );

				_fundableItems[i].Deserialize( fundableItemsList[i] as Dictionary<string, object> );
			}
		}
	}
}
