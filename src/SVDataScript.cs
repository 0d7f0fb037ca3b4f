using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Names the proto record an entity was made from. Data resolves that name in the proto
/// database (looked up again whenever the name changes).
/// Every data script on the board is counted per proto id: TotalCountPerProtoId counts those that
/// exist, ActiveCountPerProtoId only those enabled (a locked gateway disables its own, so it is not
/// yet counted as active).
/// </summary>
public class SVDataScript : MonoBehaviour
{
	public static Dictionary<string, int> TotalCountPerProtoId = new Dictionary<string, int>();
	public static Dictionary<string, int> ActiveCountPerProtoId = new Dictionary<string, int>();

	[SerializeField]
	private string _protoInstanceName;

	private ProtoData _data;
	private string _dataName;

	// The names this script is counted under, so that a later change of name is counted right.
	private string _countedTotalName;
	private string _countedActiveName;

	public string ProtoInstanceName
	{
		get { return _protoInstanceName; }
		set
		{
			if (_protoInstanceName == value)
			{
				return;
			}
			_protoInstanceName = value;
			if (_countedTotalName != null)
			{
				Count(TotalCountPerProtoId, _countedTotalName, -1);
				_countedTotalName = null;
				CountTotal();
			}
			if (_countedActiveName != null)
			{
				Count(ActiveCountPerProtoId, _countedActiveName, -1);
				_countedActiveName = null;
				CountActive();
			}
		}
	}

	public ProtoData Data
	{
		get
		{
			if (_dataName != _protoInstanceName)
			{
				_dataName = _protoInstanceName;
				_data = string.IsNullOrEmpty(_protoInstanceName) ? null : SVProtoDatabase.GetDataByTypeAndId<ProtoData>(_protoInstanceName);
			}
			return _data;
		}
	}

	void Awake()
	{
		CountTotal();
	}

	void OnEnable()
	{
		CountActive();
	}

	void OnDisable()
	{
		if (_countedActiveName != null)
		{
			Count(ActiveCountPerProtoId, _countedActiveName, -1);
			_countedActiveName = null;
		}
	}

	void OnDestroy()
	{
		if (_countedTotalName != null)
		{
			Count(TotalCountPerProtoId, _countedTotalName, -1);
			_countedTotalName = null;
		}
	}

	private void CountTotal()
	{
		if (_countedTotalName == null && !string.IsNullOrEmpty(_protoInstanceName))
		{
			_countedTotalName = _protoInstanceName;
			Count(TotalCountPerProtoId, _countedTotalName, 1);
		}
	}

	private void CountActive()
	{
		if (_countedActiveName == null && isActiveAndEnabled && !string.IsNullOrEmpty(_protoInstanceName))
		{
			_countedActiveName = _protoInstanceName;
			Count(ActiveCountPerProtoId, _countedActiveName, 1);
		}
	}

	private static void Count(Dictionary<string, int> counts, string protoId, int delta)
	{
		int count;
		counts.TryGetValue(protoId, out count);
		count += delta;
		if (count == 0)
		{
			counts.Remove(protoId);
		}
		else
		{
			counts[protoId] = count;
		}
	}
}
