/*
 * Challenge button kinds; Profile is 0 and Popup is 1.
 */
namespace ZALVETIA.Common.UserInterface.Challenges
{
	public enum ButtonType
	{
		Profile,
		Popup
	}
}
