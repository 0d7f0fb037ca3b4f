/*
 * Callback for a failed mobile storage operation, receiving an error code and description.
 */
namespace SimCity
{
	public delegate void MobileStorageOpErrorHandler(string errorCode, string errorDescription);
}
