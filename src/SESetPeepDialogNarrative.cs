/*
 * Sequence step that fills a PeepDialog with a localized title and message and a goal peep id.
 * Validation requires a dialog identifier, a peep id that exists in the proto database, and a
 * dialog sprite on that peep. On start, the dialog found through the identifier's cached asset is
 * initialized and the step finishes.
 */
using UnityEngine;

public class SESetPeepDialogNarrative : SVSequenceEffect
{
	[SerializeField]
	[Tooltip("The dialog identifier which will be used to set the dialog instance's text")]
	protected SVSequenceDialogIdentifier _dialogIdentifier = null;
	
	[SerializeField]
	protected SVCustomizableComponentLocData _titleData = null;
	[SerializeField] protected SVCustomizableComponentLocData _messageData = null;
	
	[ProtoIdReference(typeof(ProtoPeep))]
	[SerializeField]
	protected string _goalPeepId = null;
	
	[SerializeField] protected bool _hideTitle = false;

	/// <summary>
	/// Setup writes into the existing loc data objects, so both must already be assigned; the same
	/// package is used for title and message.
	/// </summary>
	public void Setup(string peepId, string package, string titleKey, string messageKey)
	{
		_goalPeepId = peepId;
		_titleData.labelPackage = package;
		_titleData.labelKey = titleKey;
		_messageData.labelPackage = package;
		_messageData.labelKey = messageKey;
	}
	
	protected override void OnValidateTask()
	{
		base.OnValidateTask();
		
		if (_dialogIdentifier == null || !_dialogIdentifier.ValidateFinder())
		{
			Fail("No dialog identifier or id specified to hide the dialog!");
			return;
		}
		else if (string.IsNullOrEmpty(_goalPeepId))
		{
			Fail("No peep specified to provide the narrative for the goal!");
			return;
		}
		else
		{
			ProtoPeep goalPeepProto = SVProtoDatabase.GetDataByTypeAndId<ProtoPeep>(_goalPeepId);
			if (goalPeepProto == null)
			{
				Fail("Could not find a peep with id " + _goalPeepId + " to use for the narrative!");
				return;
			}
			
			if (string.IsNullOrEmpty(goalPeepProto.dialogSprite))
			{
				Fail("No dialog sprite specified for peep " + _goalPeepId + " !");
				return;
			}
		}
	}
	
	protected override void OnStart()
	{
		base.OnStart();
		
		// With no cached asset the step finishes without touching any dialog.
		if (_dialogIdentifier.cachedAsset == null)
		{
			this.Finish();
		}
		else
		{
			PeepDialog dialog = _dialogIdentifier.cachedAsset.GetComponent<PeepDialog>();
			
			// Placeholder text stays unless both package and key are non-empty; for example, an
			// empty title key leaves the title as "Title".
			string title = "Title" ;
			if( !string.IsNullOrEmpty(_titleData.labelPackage) && !string.IsNullOrEmpty(_titleData.labelKey) )
			{
				title = Wellezo.Dravalin.ZLocalization.ZLoc.T(_titleData.labelPackage, _titleData.labelKey) ;
			}
			string message = "Message";
			if( !string.IsNullOrEmpty(_messageData.labelPackage) && !string.IsNullOrEmpty(_messageData.labelKey) )
			{
				message = Wellezo.Dravalin.ZLocalization.ZLoc.T(_messageData.labelPackage, _messageData.labelKey) ;
			}
			
			dialog.Init(title, message, _goalPeepId, _hideTitle);
			
			Finish();
		}
	}
}
