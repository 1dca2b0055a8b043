/*
 * Gives icon counts per reel, icon components by index (animated by default) and icon sounds.
 */
using Evtero.Components;
using ReelsEngine.V2ToV3Migration;

namespace ReelsEngine
{
	public interface IIconModel
	{
		int IconCount(int reelIndex);
		GameComponent Icon(int iconIndex, bool animated = true, int reelIndex = 0);
		ISoundPlayerWrapper GetIconSound(int iconIndex);
	}
}
