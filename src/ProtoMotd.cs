using ProtoBuf;

/// <summary>
/// A message-of-the-day card: what it shows, when it may pop up by itself and what it needs. The
/// runtime fields are kept by MotdManager (and saved in the player's blob), not read from data.
/// </summary>
[ProtoContract]
[ProtoDerivedFromData(130, typeof(ProtoData))]
public class ProtoMotd : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public MotdCardType cardType;

	[ProtoMember(2, IsRequired = false)]
	public string dialogPrefab;

	[ProtoMember(3, IsRequired = false)]
	public string contentPrefab;

	[ProtoMember(4, IsRequired = false)]
	public string sequenceId;

	[ProtoMember(5, IsRequired = false)]
	public string hudIcon;

	[ProtoMember(6, IsRequired = false)]
	public string[] motdData;

	/// <summary>
	/// How often the card may pop up by itself; 0 means without limit.
	/// </summary>
	[ProtoMember(7, IsRequired = false)]
	public int autopopMaxViews;

	[ProtoMember(8, IsRequired = false)]
	public long autopopCooldownSeconds;

	/// <summary>
	/// Unix time after which the card no longer shows; long.MaxValue (the default) means never.
	/// </summary>
	[ProtoMember(9, IsRequired = false)]
	public long AutopopExpirationTime = long.MaxValue;

	[ProtoMember(10, IsRequired = false)]
	public bool ignoreGlobalCooldown;

	[ProtoMember(11, IsRequired = false)]
	public ProtoExpression customRequirements;

	public int runtimeAutopopViewedCount;
	public long runtimeNextAllowedAutopop;
	public int runtimeCustomPriority;
	public string diagnosticMessage;

	/// <summary>
	/// A card shows a HUD icon while it has one, has not expired and meets its requirements.
	/// </summary>
	public bool CanShowHudIcon()
	{
		return !string.IsNullOrEmpty(hudIcon) && AutopopExpirationTime >= MotdManager.Now && this.CheckRequirements();
	}
}
