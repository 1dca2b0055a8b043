/*
 * Contract for an action its holder ends by calling Finish.
 */
namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
	public interface IBeforeLinesAnimationAction
	{
		void Finish();
	}
}
