/*
 * Base blob callback contract whose only member is a parameterless Awake method.
 */
namespace SimCity
{
    public interface IUserBlobCallbacksBase
    {
        void Awake();
    }
}
