using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;
using UnityEngine;

    /// <summary>
    /// Base building definition, registered as protobuf-net subtype 104 of ProtoData. Several
    /// interface properties here are fixed: their getters return constants and their setters only
    /// log an error.
    /// </summary>
    [ProtoBuildingValidator]
	[ProtoDerivedFromData(104, typeof(ProtoData))]
	[ProtoContract]
public class ProtoBuilding : ProtoData, IProtoLocalized, IProto, IProtoData, IProtoInventoryItem, IProtoGrouped, IProtoPrefab, IProtoBuildable, IProtoCityPrefab, IProtoMarketInfo, IProtoNavigationPoint, IProtoPeepSpawner, IProtoStorable
    {
        public ProtoBuilding()
        {
            // Members marked DefaultValue are neither written nor assigned by protobuf-net when
            // equal to that default. The constructor must therefore set "none" itself, or a record
            // without this field would load as null.
            this.marketCategoryId = "none";
        }

        /// <summary>
        /// The tags array is shared with the source. capPreReqs is a shallow array clone, so its
        /// elements are shared too. investmentData is deep-copied when the source has one.
        /// </summary>
        public ProtoBuilding(ProtoBuilding source) : base(source) {
            this.prefab = source.prefab;
            this.removable = source.removable;
            this.marketCategoryId = source.marketCategoryId;
            this.marketPriority = source.marketPriority;
            if (source.capPreReqs != null)
            {
                this.capPreReqs = (source.capPreReqs.Clone() as ProtoPlusCapPreReq[]);
            }
            this.peepSpawnCount = source.peepSpawnCount;
            this.storable = source.storable;
            if (source.investmentData != null)
            {
                this.investmentData = new ProtoInvestment(source.investmentData);
            }
            this.tags = source.tags;
            this.marketBuildingIconYOffset = source.marketBuildingIconYOffset;
            this.cardDetailsIcon = source.cardDetailsIcon;
            this.helpDialog = source.helpDialog;
            this.useBuildingLevelForLocId = source.useBuildingLevelForLocId;
            this.isUnique = source.isUnique;
        }

        [ResourcePathValidator]
        [ProtoMember(1, IsRequired=true)]
        public string prefab {
            get;
            set;
        }

        /// <summary>
        /// isUnique and removable have no ProtoMember, so they are never loaded from data.
        /// </summary>
        public bool isUnique {
            get;
            set; 
        }

        /// <summary>
        /// Every level returns the same prefab here. Subclasses may override this per level.
        /// </summary>
        public virtual string GetPrefabForLevel(int level) {
            if (level >= 1 && level > 1) {
            }
            return this.prefab;
        }

        public bool removable {
            get;
            set;
        }

        [ProtoMember(2, IsRequired=false)]
        public ProtoInvestment investmentData {
            get;
            set;
        }

        /// <summary>
        /// Every building type here reports that it uses a builder.
        /// </summary>
        public virtual bool usesBuilder {
            get {
                return true;
            }

            set {
                // doing a Set generally indicates some sort of data updating being done by the editor
                // this should not happen for runtime proto editing, so we give an error to make sure
                // we are made aware of it at the moment.
                Debug.LogError("' Set ' operation not support for ProtoBuilding.usesBuilder on " + this.id);
            }
        }

        /// <summary>
        /// This returns investmentData itself, not a copy. ProtoHouse overrides it to return a copy
        /// with adjusted costs.
        /// </summary>
        public virtual ProtoInvestment marketInvestment
        {
            get {
                return this.investmentData;
            }

            set {
                // doing a Set generally indicates some sort of data updating being done by the editor
                // this should not happen for runtime proto editing, so we give an error to make sure
                // we are made aware of it at the moment.
                Debug.LogError("' Set ' operation not support for ProtoBuilding.marketInvestment on " + this.id);
            }
        }

        public virtual string prefabDisplay {
            get {
                return this.prefab;
            } set {
                this.prefab = value;
            }
        }

        [DefaultValue("none")]
        [ProtoMember(6, IsRequired = false)]
        public string marketCategoryId {
            get;
            set;
        }

        [ProtoMember(7, IsRequired = false)]
        public int marketPriority {
            get;
            set;
        }

        [ProtoMember(12, IsRequired = false)]
        public float marketBuildingIconYOffset {
            get;
            set;
        }

        [ProtoMember(13, IsRequired = false)]
        public string cardDetailsIcon {
            get;
            set;
        }

        public bool ShowInMarket() {
            // Any category other than "none" lists the building in the market.
            return this.marketCategoryId != "none";
        }

        public virtual string groupName {
            get {
                return "building";
            }
            set {
                // doing a Set generally indicates some sort of data updating being done by the editor
                // this should not happen for runtime proto editing, so we give an error to make sure
                // we are made aware of it at the moment.
                Debug.LogError("' Set ' operation not support for ProtoBuilding.groupName on " + this.id);
            }
        }

        public virtual IProtoRequirement purchasePreReq
        {
            get
            {
                // Null when there is no investment data.
                return (this.investmentData == null) ? null : this.investmentData.unlockPreReq;
            }
            set 
            {
                // doing a Set generally indicates some sort of data updating being done by the editor
                // this should not happen for runtime proto editing, so we give an error to make sure
                // we are made aware of it at the moment.
                Debug.LogError("' Set ' operation not support for ProtoBuilding.purchasePreReq on " + this.id);

            }
        }

        [ProtoMember(8, IsRequired = false)]
        public ProtoPlusCapPreReq[] capPreReqs {
            get;
            set;
        }

        [ProtoMember(10, IsRequired = false)]
        public int peepSpawnCount {
            get;
            set;
        }

        [ProtoMember(11, IsRequired=false)]
        public bool storable {
            get;
            set;
        }
               
        [ProtoMember(14, IsRequired=false)]
        public string[] tags {
            get;
            set;
        }

        [ProtoMember(15, IsRequired=false)]
        public string helpDialog {
            get;
            set;
        }

        [ProtoMember(16, IsRequired = false)]
        public bool useBuildingLevelForLocId {
            get;
            set;
        } 
        /// <summary>
        /// With useBuildingLevelForLocId set, the name key uses the full id. Otherwise it is built
        /// from StripLevelFromProtoID(). detailsKey and headlineKey always use the full id.
        /// </summary>
        public virtual string itemsKey
        {
            get
            {
                if (this.useBuildingLevelForLocId)
                {
                    return this.id + "_name";
                }
                else
                {
                    return this.StripLevelFromProtoID() + "_name";
                }
            }
        }

        public virtual string detailsKey
        {
            get
            {
                return this.id + "_details";
            }
        }

        public string headlineKey
        {
            get
            {
                return this.id + "_headline";
            }
        }

        public virtual string peepSpawnBehavior
        {
            get
            {
                return "none";
            }
            set
            {
                // doing a Set generally indicates some sort of data updating being done by the editor
                // this should not happen for runtime proto editing, so we give an error to make sure
                // we are made aware of it at the moment.
                Debug.LogError("' Set ' operation not support for ProtoUpgradeableBuilding.peepSpawnBehavior on " + this.id);
            }
        }
        
        public string targetInventory {
            get {
                return "BuildingStorage";
            }
            set {
                // doing a Set generally indicates some sort of data updating being done by the editor
                // this should not happen for runtime proto editing, so we give an error to make sure
                // we are made aware of it at the moment.
                Debug.LogError("' Set ' operation not support for ProtoUpgradeableBuilding.targetInventory on " + this.id);
            }
            
            
        }

        /// <summary>
        /// Built lazily from tags on the first HasTags call. Later changes to tags are not picked
        /// up.
        /// </summary>
        private HashSet<string> _tagsSet;

        /// <summary>
        /// True only if every requested tag is present. An empty request gives true when the
        /// building has tags. A building with no tags always gives false. A null request throws
        /// once tags exist.
        /// </summary>
        public bool HasTags(string[] targetTags)
        {

            bool allTagsFound = true;

            if (tags != null && _tagsSet == null)
            {
                _tagsSet = new HashSet<string>();
                for (int loopa = 0, loopaLen = tags.Length; loopa < loopaLen; ++loopa)
                {
                    _tagsSet.Add(tags[loopa]);
                }
            }

            if (_tagsSet != null)
            {

                var len = targetTags.Length;
                for (int i = 0; i < len; i++)
                {
                    if (!_tagsSet.Contains(targetTags[i]))
                    {
                        allTagsFound = false;
                        break;
                    }
                }
            }
            else
            {
                allTagsFound = false;
            }
            return allTagsFound;
        }

        /// <summary>
        /// Virtual so that each subclass returns a copy of its own type.
        /// </summary>
        public virtual ProtoBuilding Clone()
        {
            return new ProtoBuilding(this);
        }
    }


    /// <summary>
    /// Registered as protobuf-net subtype 105 of ProtoBuilding. Levels form a chain through
    /// nextLevelId.
    /// </summary>
    [ProtoContract]
	[ProtoDerivedFromData(105, typeof(ProtoBuilding))]
public class ProtoUpgradeableBuilding : ProtoBuilding, IProtoUpgradeable
            {
	[ProtoMember(21, IsRequired = true)]
            public int level {
                get;
                set; 
            }

	[ProtoMember(22, IsRequired = false)]
	public string nextLevelId {
                get;
                set;
            }

	[ProtoMember(23, IsRequired = false)]
	[ProtoIdReferenceValidator(typeof(ProtoSound), false, null)]
	public string upgradeSound;

	public ProtoUpgradeableBuilding()
	{
	}

	public ProtoUpgradeableBuilding(ProtoUpgradeableBuilding source) : base(source)
	{
		this.level = source.level;
		ProtoUpgradeableBuilding building = this;
		string nextLevelId;
                // An empty next level id is stored as null, so CanUpgrade behaves the same either
                // way.
                if (!string.IsNullOrEmpty(source.nextLevelId))
                {
			nextLevelId = source.nextLevelId;
		}
                else
                {
			nextLevelId = null;
		}
		building.nextLevelId = nextLevelId;
		this.upgradeSound = source.upgradeSound;
	}

            /// <summary>
            /// The last level in a chain has no nextLevelId.
            /// </summary>
            public bool CanUpgrade() {
                return !string.IsNullOrEmpty(this.nextLevelId);
            }

            /// <summary>
            /// Walks the nextLevelId chain from the base id. It returns true if the test id appears
            /// at any later step. The same id, or an empty test id, gives false. The walk stops
            /// when an id is not found as a ProtoUpgradeableBuilding. A chain that loops back on
            /// itself never ends.
            /// </summary>
            public static bool IsUpgradedVersionOfBuilding(string baseUpgradeableBuildingId, string testBuildingId) {
                var result = false;

                if (baseUpgradeableBuildingId != testBuildingId 
                        && !string.IsNullOrEmpty(testBuildingId)) {
                    ProtoUpgradeableBuilding pb = null;
                    
                    string checkPbName = baseUpgradeableBuildingId;
                    while (!string.IsNullOrEmpty(checkPbName)) {
                        pb = SVProtoDatabase.GetDataByTypeAndId<ProtoUpgradeableBuilding>(checkPbName);
                        if (pb == null) {
                            break;
                        }
                        if (pb.nextLevelId == testBuildingId) {
                            result = true;
                            break;
                        }

                        // Get next level
                        checkPbName = pb.nextLevelId;
                        pb = null;
                    }
                }


                return result;
            }


    /// <summary>
    /// Each output array has one slot, filled from the first reward only. With no rewards, the icon
    /// is empty, the amount is "0" and the item id is null. The reward item must resolve to an
    /// IProtoItem.
    /// </summary>
    public virtual void GetBuildingUpgradeResultsUI(out string[] upgradeResultsIconNameArray, out string[] upgradeResultsAmountStringArray, out string[] upgradeResultsItemIdsStringAray, out string upgradeBuilding3DUIPrefab)
    {
	upgradeResultsIconNameArray = new string[1];
	upgradeResultsIconNameArray[0] = string.Empty;
	upgradeResultsAmountStringArray = new string[1];
        upgradeResultsItemIdsStringAray = new string[1];

        int upgradeAmount = 0;

	if (this.investmentData != null && this.investmentData.rewards.HasItems()) {
		ProtoItemAmount itemAmount = this.investmentData.rewards[0];
                upgradeAmount = itemAmount.amount;
		IProtoItem dataByTypeAndId = SVProtoDatabase.GetDataByTypeAndId<IProtoItem>(itemAmount.item);
		upgradeResultsIconNameArray[0] = dataByTypeAndId.icon;
                upgradeResultsItemIdsStringAray[0] = itemAmount.item;
	}
	upgradeResultsAmountStringArray[0] = string.Empty + upgradeAmount.ToString();
	upgradeBuilding3DUIPrefab = this.prefab;
    }

    public override ProtoBuilding Clone()
    {
        return new ProtoUpgradeableBuilding(this);
    }
}
