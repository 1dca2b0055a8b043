/*
 * Builds icon names, static or animated, and icon sound names from icon indices.
 */
namespace ReelsEngine
{
	public interface IIconNameConvention
	{
		string StaticIconPattern { get; }
		string AnimatedIconPattern { get; }
		string GetName(int iconIndex, bool isAnimated);
		string GetSoundName(int iconIndex);
	}
}
