/*
 * Opens a dialog, either by prefab or by proto id, when this object is tapped outside visit mode.
 * It can set a flag that afterwards makes it ignore taps.
 */
using UnityEngine;

public class OpenDialogOnGesture : SVTouchBehavior 
{
	[SerializeField]
	protected SVDialog _dialogPrefab;
	public string DialogName { get { return _dialogName; } set { _dialogName = value; } }


	[SerializeField]
	protected string _dialogName;

	[SerializeField]
	protected string _flag;
	public string Flag { get { return _flag; } set { _flag = value; } }
	public bool setFlag = true;

	[SerializeField]
	protected bool _isQueued = true;

	public bool checkInternet = false;

	public bool swallowTouch = true;

	SVDataScript _data;
	
	void Awake()
	{
		_data = GetComponent<SVDataScript>();
	}

	public override bool OnTouch (SVGestureEvent gesture)
	{
		if((gesture is SVTapEvent) == false)
			return false;

		if(SVVisitModeManager.VisitMode == true)
			return false;

		// Once the flag is set, taps are ignored and false is returned, so the touch is not
		// consumed.
		if(!string.IsNullOrEmpty(_flag) && FlagsHelper.IsFlagSet(_flag))
			return false;

		if(checkInternet)
		{			
			if(!SocialManager.FastConnectivityCheckWithToaster(_data == null ? null : _data.Data.GetItemName()))
			{
				// A failed connectivity check returns true, consuming the tap without opening
				// anything.
				return true;
			}				
		}

		if(gesture is SVTapEvent)
		{
			if(_dialogPrefab != null)
			{
				if(!_isQueued)
				{
					GameObject dialogGo = SVUIManager.Instance.OpenDialog(_dialogPrefab);
					if(dialogGo == null)
						return false;
				
					EnableFlag();
				}
				else
				{
					// When the dialog is queued, the flag is set later in OnDialogOpened, once the
					// dialog actually opens.
					SVUIManager.Instance.QueueDialog(_dialogPrefab, OnDialogOpened);
				}

				return swallowTouch;
			}
			else if(_dialogName != null && _dialogName.Length > 0)
			{
				if(!_isQueued)
				{
					GameObject dialogGo = SVUIManager.Instance.OpenDialogByProtoId(_dialogName);
					if(dialogGo == null)
						return false;
				}
				else
				{
					SVUIManager.Instance.QueueDialogByProtoId(_dialogName, null);
				}

				// Unlike the prefab path, the flag is set here even when the dialog was only
				// queued.
				EnableFlag();
				return swallowTouch;
			}	
		}

		return false;
	}

	void OnDialogOpened(GameObject obj)
	{
		EnableFlag();		
	}

	void EnableFlag()
	{
		if(setFlag && !string.IsNullOrEmpty(_flag))
		{
			FlagsHelper.SetFlag(_flag);
			PickDisplayManager.Instance.UpdatePickDisplays();
		}
	}

	
}
