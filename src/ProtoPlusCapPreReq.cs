/*
 * Pairs an amount added to a cap with the prerequisite that unlocks it. The two-argument
 * constructor stores a copy of the given prerequisite, not the caller's object.
 */
using ProtoBuf;

[ProtoContract]
public class ProtoPlusCapPreReq
    {
        [ProtoMember(1, IsRequired = false)]
        public int plusCapAmount;

        [ProtoMember(2, IsRequired = false)]
        public ProtoPreReqInfo plusCapPreReq;

        public ProtoPlusCapPreReq() {
            this.plusCapAmount = 0;
            this.plusCapPreReq = null;
        }

        public ProtoPlusCapPreReq(int plusAmount, ProtoPreReqInfo preReq)
        {
            this.plusCapAmount = plusAmount;
            this.plusCapPreReq = new ProtoPreReqInfo(preReq);
        }

        /// <summary>
        /// A null prerequisite prints as empty quotes.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[ProtoPlusCapPreReq : add {0} if '{1}' has occured]", this.plusCapAmount, this.plusCapPreReq);
        }
    }
