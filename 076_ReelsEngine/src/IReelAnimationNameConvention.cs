/*
 * Gives icon names by index, plus start and stop state names for animations.
 */
namespace ReelsEngine
{
	public interface IReelAnimationNameConvention
	{
		string GetIconName(int iconIndex);
		string GetStartStateName(int animationNum);
		string GetStopStateName();
	}
}
