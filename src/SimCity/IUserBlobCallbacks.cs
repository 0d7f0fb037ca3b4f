/*
 * Two callbacks for saving user blob data: one returns a summary dictionary, the other integer
 * progress, sub-progress and a details dictionary.
 */
namespace SimCity
{
    public interface IUserBlobSummaryCallbacks
    {
        System.Collections.Generic.Dictionary<string, object> GetBlobSummaryDataToSave();
    }
    public interface IUserBlobProgressCallbacks
    {
        int GetBlobProgressToSave();
        int GetBlobSubProgressToSave();
        System.Collections.Generic.Dictionary<string, object> GetBlobProgressDetailsToSave();
    }
}
