/*
 * Contract for a bonus action its holder ends by calling Finish.
 */
namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
	public interface IBonusAction
	{
		void Finish();


	}
}
