/*
 * Holds the serialized settings for one custom level-up dialog, registered with ProtoData as
 * derived type 145. The member numbers identify each field in stored data, so they must not be
 * reused or renumbered.
 */
using UnityEngine;
using ProtoBuf;

[ProtoContract]
[ProtoDerivedFromData(145, typeof(ProtoData))]
public class ProtoCustomLevelUpDialog : ProtoData
{
	public ProtoCustomLevelUpDialog()
	{
		// Both arrays start empty, so reading them gives a zero-length array when no values are
		// set.
		featureIcons = new string[0];
		featureLocTexts = new string[0];
	}

	[ProtoMember(2)]
	public int level { get; set; }
	
	[ProtoMember(3)]
	public CustomLevelUpDialogType type { get; set; }
	
	[ProtoMember(4)]
	public string cameraTarget { get; set; }
	
	[StringReferenceValidator("Dialogs"), ProtoMember(5)]
	public string buttonLocText { get; set; }
	
	[SpreadsheetColumnNames("featureIcon"), ProtoMember(6)]
	public string[] featureIcons { get; set; }
	
	[SpreadsheetColumnNames("featureLocText"), StringReferenceArrayValidatorAttribute("Dialogs"), ProtoMember(7)]
	public string[] featureLocTexts { get; set; }
	
	[ProtoMember(8)]
	public bool autoTapAfterPan { get; set; }
}
