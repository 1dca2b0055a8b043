/*
 * Maps wheel directions to signs: Left is 1, Right is -1.
 */
namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Wheel
{
	public enum WheelDirection
	{
		Left = 1,
		Right = -1
	}
}
