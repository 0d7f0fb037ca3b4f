/*
 * Handlers receive BackButtonFlags by reference, so changes they make reach the caller.
 */
namespace SimCity
{
	public interface IHardwareBackButtonHandler
	{
		void OnHardwareBackButtonPressed(ref BackButtonFlags flags);
	}
}
