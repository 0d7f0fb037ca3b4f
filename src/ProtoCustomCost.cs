/*
 * Holds a replacement cost list tied to a building index. The array constructor clones the given
 * array, so its ProtoItemAmount elements stay shared with the caller.
 */
using ProtoBuf;

[ProtoContract]
public class ProtoCustomCost
    {
        [ProtoMember(1, IsRequired = false)]
           public int buildingIndex;

        [ProtoMember(2, IsRequired = false)]
            public ProtoItemAmount[] costs;

        public ProtoCustomCost() {
            this.buildingIndex = 0;
            this.costs = null;
        }

        public ProtoCustomCost(int buildingIndex, ProtoItemAmount[] cost) {
            this.buildingIndex = buildingIndex;
            this.costs = (ProtoItemAmount[])cost.Clone();
        }
    }
