/// <summary>
/// Applies a stored franchise request to the data manager given at construction, dispatching on its
/// type to the matching accept, reject, fund, remind or remove call. Each call passes false as its
/// last argument, whereas FranchiseMember's own remind and remove paths pass true. Reject ignores
/// the timestamp, while fund, remind and remove ignore the message. Execute returns the manager's
/// result; an unrecognised type is logged with the request's text form and returns false.
/// </summary>
public class FranchiseRequestExecutor
{
    private FranchiseDataManager manager;

    public FranchiseRequestExecutor(FranchiseDataManager manager)
    {
        this.manager = manager;
    }
    
    public bool Execute(FranchiseRequestDataModel request)
    {
        bool success = false;
        switch (request.Type)
        {
            case FranchiseRequestType.AcceptFranchiseMember:
                {
                    success = manager.AcceptFranchiseMember(request.FranchiseId, request.PlayerId, request.Message, request.Timestamp, false);
                    break;
                }
            case FranchiseRequestType.RejectFranchiseMember:
                {
                    success = manager.RejectFranchiseMember(request.FranchiseId, request.PlayerId, request.Message, false);
                    break;
                }
            case FranchiseRequestType.AcceptFundFranchiseMember:
                {
                    success = manager.AcceptFundFranchiseMember(request.FranchiseId, request.PlayerId, request.Timestamp, false);
                    break;
                }
            case FranchiseRequestType.RemindFranchiseMember:
                {
                    success = manager.RemindFranchiseMember(request.FranchiseId, request.PlayerId, request.Timestamp, false);
                    break;
                }
            case FranchiseRequestType.RemoveFranchiseMember:
                {
                    success = manager.RemoveFranchiseMember(request.FranchiseId, request.PlayerId, request.Timestamp, false);
                    break;
                }
            default:
                manager.LogError("Unknown request type. request={0}", request);
                success = false;
                break;
        }
        return success;
    }
}
