/*
 * Scatter action exposing its win line and icon, visibility control and Finish.
 */
namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
	public interface IScattterAction
	{
		void Finish();
		void SetIconVisible(int x, int y, bool visible);
		void SetIconsVisible(bool visible);
		WinLine Line { get; }
		AnimatedIcon Icon { get; }
	}
}
