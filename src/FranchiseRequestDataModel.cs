/*
 * Stores one franchise request (type, franchise id, sending player, message, timestamp) under the
 * short keys id, t, pid, msg and time. TargetPlayerId is neither written nor read by the
 * dictionary conversion.
 */
using System.Collections.Generic;

/* PERSISTENT DATA MODEL */
public class FranchiseRequestDataModel
{
    public FranchiseRequestType Type;
    public string FranchiseId;
    public string PlayerId;
    public string Message;
    public long Timestamp;

    public string TargetPlayerId { get; set; }

    public Dictionary<string, object> ToDictionary()
    {
        var dict = new Dictionary<string, object>();
        dict.Add("id", FranchiseId);
        dict.Add("t", (int)Type);
        dict.Add("pid", PlayerId);
        dict.Add("msg", Message);
        dict.Add("time", Timestamp);
        return dict;
    }

    public static FranchiseRequestDataModel FromDictionary(Dictionary<string, object> data)
    {
        var request = new FranchiseRequestDataModel();
        request.FranchiseId = data.GetOrDefaultString("id", null);
        // A missing type reads as 0 and is cast to the request type enum unchecked.
        request.Type = (FranchiseRequestType)data.GetOrDefaultInt32("t", 0);
        request.PlayerId = data.GetOrDefaultString("pid", null);
        request.Message = data.GetOrDefaultString("msg", null);
        request.Timestamp = data.GetOrDefaultInt64("time", 0L);
        return request;
    }

    public override string ToString()
    {
        return string.Format("[FranchiseRequest Type={0} Id={1} SenderId={2} Payload={3} Timestamp={4}]", Type, FranchiseId, PlayerId, Message, Timestamp.ToString());
    }
}
