using System;
using UnityEngine;

/// <summary>
/// A serializable connection to another part that implements T. The connection is either handed
/// to the constructor or set through Interface, or is the component stored in _component (as a
/// prefab stores it). IsValid is false when nothing is connected or the connected object has been
/// destroyed.
/// </summary>
[Serializable]
public class SVInterfaceComponent<T> where T : class
{
	[SerializeField]
	protected UnityEngine.Object _component;

	private T _interface;

	public SVInterfaceComponent()
	{
	}

	public SVInterfaceComponent(T connection)
	{
		Interface = connection;
	}

	public T Interface
	{
		get
		{
			if (_interface == null && (object)_component != null)
			{
				_interface = _component as T;
			}
			return _interface;
		}
		set
		{
			_interface = value;
			_component = value as UnityEngine.Object;
		}
	}

	/// <summary>The object the connected component sits on; null when nothing is connected.</summary>
	public GameObject gameObject
	{
		get
		{
			Component component = Interface as Component;
			return component != null ? component.gameObject : null;
		}
	}

	public bool IsValid
	{
		get
		{
			T connection = Interface;
			if (connection == null)
			{
				return false;
			}
			// A connected engine object counts only while it has not been destroyed.
			UnityEngine.Object engineObject = connection as UnityEngine.Object;
			return (object)engineObject == null || engineObject != null;
		}
	}
}
