/*
 * Free spin count; only a count above zero means spins remain.
 */
namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
	public class FreeSpinsDescr
	{
		public virtual bool HasFreeSpins()
		{
			return this.count > 0;
		}

		public int count;
	}
}
