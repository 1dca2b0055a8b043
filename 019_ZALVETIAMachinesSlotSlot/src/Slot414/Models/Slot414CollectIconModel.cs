/*
 * Holds a grid position, a prize side and a list of collected-icon models. The list is stored by
 * reference, so changes to it are shared with the caller.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Models
{
	public class Slot414CollectIconModel
	{
		public readonly Point Position;

		public readonly Slot367ScatPrizeSide Side;

		public readonly List<Slot414CollectedIconModel> CollectedIconWithSides;

		public Slot414CollectIconModel(Point position, Slot367ScatPrizeSide side, List<Slot414CollectedIconModel> collectedIconWithSides)
		{
			Position = position;
			Side = side;
			CollectedIconWithSides = collectedIconWithSides;
		}
	}
}
