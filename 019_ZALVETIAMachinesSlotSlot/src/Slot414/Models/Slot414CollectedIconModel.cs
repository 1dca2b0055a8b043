/*
 * Mutable position and value pair stored in a collect icon's list.
 */
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Models
{
	public class Slot414CollectedIconModel
	{
		public Point Position;
		public long Value;

		public Slot414CollectedIconModel(Point position, long value)
		{
			Position = position;
			Value = value;
		}
	}
}
