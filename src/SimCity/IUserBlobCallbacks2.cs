/*
 * Extends the base blob callbacks with saving to a BlobSaveDictionary and restoring from a
 * string-keyed dictionary, and declares a separate interface exposing a string UniqueIdentifier.
 */
using System.Collections.Generic;
namespace SimCity
{
    public interface IUserBlobCallbacks2 : IUserBlobCallbacksBase
    {
        BlobSaveDictionary GetBlobDataToSave();
        void RestoreFromBlobData(Dictionary<string, object> membersAndValues);
    }
    public interface IUserBlobCallbacksUniqueIdentifier
    {
        string UniqueIdentifier { get; }
    }
}
