/*
 * Holds the price, rewards, duration and unlock requirement of a purchase. The copy constructor
 * deep-copies the item arrays and the prerequisite. The query helpers scan the costs and rewards
 * arrays.
 */
using ProtoBuf;

[ProtoContract]
public class ProtoInvestment
    {
        [ProtoMember(1, IsRequired = false)]
        public ProtoItemAmount[] costs
        {
            get;
            set;
        }

        [ProtoMember(2, IsRequired=false)]
        public ProtoItemAmount[] rewards {
            get;
            set;
        }

        [ProtoMember(3, IsRequired = false)]
        public int timeInSeconds
        {
            get;
            set;
        }

        [ProtoMember(4, IsRequired = false)]
        public ProtoMultiPreReqInfo unlockPreReq
        {
            get;
            set;
        }

        public ProtoInvestment(){}

        /// <summary>
        /// The arrays and the prerequisite get new objects, so a copy can change without affecting
        /// the source. Null arrays stay null.
        /// </summary>
        public ProtoInvestment(ProtoInvestment source)
        {
            this.timeInSeconds = source.timeInSeconds;
            if (source.unlockPreReq != null)
            {
                this.unlockPreReq = new ProtoMultiPreReqInfo(source.unlockPreReq);
            }
            this.costs = source.costs.Copy();
            this.rewards = source.rewards.Copy();
        }

        public override string ToString()
        {
            // Null arrays count as zero, so ToString works on a partly filled investment.
            int costCount = (this.costs == null) ? 0 : this.costs.Length;
            int rewardCount = (this.rewards == null) ? 0 : this.rewards.Length;
            return string.Format("ProtoInvestment : {0} costs, {1} rewards, {2} sec", costCount, rewardCount, this.timeInSeconds);
        }

	/// <summary>
	/// With no prerequisite, an investment counts as unlocked.
	/// </summary>
	public bool IsUnlocked()
	{
		bool result = true;
		if (this.unlockPreReq != null)
		{
			result = this.unlockPreReq.Met(true);
		}
		return result;
	}

	/// <summary>
	/// Returns on the first match. The costs array must be non-null.
	/// </summary>
	public bool ContainsItemCost(string itemName)
	{
		for (int i = 0; i < this.costs.Length; i++)
		{
			ProtoItemAmount protoItemAmount = this.costs[i];
			if (protoItemAmount.item == itemName)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the first reward with that item name, or null if none matches. The rewards array
	/// must be non-null.
	/// </summary>
	public ProtoItemAmount GetItemReward(string itemName)
	{
		for (int i = 0; i < this.rewards.Length; i++)
		{
			ProtoItemAmount protoItemAmount = this.rewards[i];
			if (protoItemAmount.item == itemName)
			{
				return protoItemAmount;
			}
		}
		return null;
	}
}
