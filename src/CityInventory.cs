/*
 * Loads an inventory's name and starting items from the proto database record named by _protoId,
 * then calls OnAwake so subclasses can finish setup once those items are in.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// An inventory which can be populated with items from the
/// server side proto database (see scripts/proto/*.proto).
/// </summary>
public class CityInventory : SVInventory
{
	[SerializeField]
	protected string _protoId;

	public string Id
	{
		get { return _protoId; }
	}

	private ProtoItemInventory _data;
	public ProtoItemInventory Data
	{
		get
		{
			// Cached after the first successful lookup; an empty id logs an error on every access
			// and leaves Data null.
			if (_data == null)
			{
				if (string.IsNullOrEmpty(_protoId))
				{
					Debug.LogError("Empty Proto Id for inventory " + _name + " On Game Object " + gameObject.name + " !");
				}
				else
				{
					_data = SVProtoDatabase.GetDataByTypeAndId<ProtoItemInventory>(_protoId);
				}
			}
			return _data;
		}
	}

	/// <summary>
	/// This is used for those who need to use their Awake() generation as priority over this script
	/// i.e: awake1.cs will execute before awake2.cs, so if we need this done before that script, we make this virtual Awake
	/// </summary>
	public override void Awake()
	{
		base.Awake();

		// With no record the inventory is neither cleared nor renamed, and OnAwake does not run.
		if (Data != null)
		{
			_inventory.Clear();
			_name = Data.id;

			if (Data.initialValues != null)
			{
				for (int i = 0; i < Data.initialValues.Length; ++i)
				{
					var item = Data.initialValues[i];
					AddSilently(item.item, item.amount);
				}
			}

			OnAwake();
		}
	}
	
	protected virtual void OnAwake()
	{
		
	}
}
