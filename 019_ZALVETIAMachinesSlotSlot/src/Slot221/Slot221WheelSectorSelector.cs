/*
 * Picks a random wheel stop for a prize and works out how long the slowed spin should last. Select
 * builds a list of sub-sectors for the prize and chooses one as the stop. It then walks one to
 * three entries backward through that list, summing the angles between sector middles, and turns
 * that sum into a duration at the slowed speed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot221.Wheel;
using ZALVETIA.Machines.Slot.Wheel;
using ZALVETIA.Machines.Slot.Wheel.CustomConfig;

namespace ZALVETIA.Machines.Slot.Slot.Slot221
{
	public class Slot221WheelSectorSelector
	{
		public Slot221WheelSectorSelectionResult Select(Slot221WheelConfig config, IReadOnlyList<IWheelSector> sectors, int prizeId)
		{
			// Each matching entry, in display order, gives one sub-sector drawn at random from its
			// first five, so each entry needs at least five.
			List<WheelCellSectorItemInfo> subSectors = (from i in (from i in config.SectorConfig where i.PrizeId == prizeId select i).ToList() orderby i.DisplayIndex select i.SubSectors[_random.Next(0, 5)]).ToList();
			int selectedIndex = _random.Next(0, subSectors.Count);
			WheelCellSectorItemInfo prizeSectorTuple = subSectors[selectedIndex];
			int stepCount = _random.Next(1, 4);
			int step = 0;
			float distance = 0f;
			int currentIndex;
			// The update copies selectedIndex, already moved back, into currentIndex; with three
			// entries, start 0 and two steps, it visits 0→2, then 2→1, and ends at 1.
			for (currentIndex = selectedIndex; step < stepCount; currentIndex = selectedIndex) {
				int previousIndex = currentIndex - 1;
				if (previousIndex < 0) {
					previousIndex = subSectors.Count - 1;
				}
				IWheelSector currentSector = GetSectorFromSubSector(subSectors, sectors, currentIndex);
				IWheelSector previousSector = GetSectorFromSubSector(subSectors, sectors, previousIndex);
				// Two neighbours on the same sector add a full 360-degree turn on top of their
				// distance.
				if (currentSector.Index == previousSector.Index) {
					distance += 360f;
				}
				distance += WheelUtils.GetDistance(currentSector.Segment.MiddleAngle, previousSector.Segment.MiddleAngle);
				step++;
				selectedIndex = previousIndex;
			}
			float anglePerMillisecond = WheelUtils.ToAnglePerMillisecond(WheelUtils.ToRotationsPerMillisecond(config.RotationsPerSecond * config.DecelerationFactor));
			// Milliseconds needed to cover the summed angle at the slowed speed.
			int duration = Convert.ToInt32(distance / anglePerMillisecond);
			IWheelSector stopSector = sectors.First((IWheelSector i) => i.Index == prizeSectorTuple.SectorIndex);
			IWheelSector adjustSector = GetSectorFromSubSector(subSectors, sectors, currentIndex);
			return new Slot221WheelSectorSelectionResult
			{
				Duration = duration,
				AdjustDistanceAngle = adjustSector.Segment.MiddleAngle,
				StopSector = stopSector
			};
		}

		private IWheelSector GetSectorFromSubSector(IList<WheelCellSectorItemInfo> subSectors, IReadOnlyList<IWheelSector> sectors, int index)
		{
			int subSectorIndex = subSectors[index].SectorIndex;
			return sectors.First((IWheelSector i) => i.Index == subSectorIndex);
		}

		private readonly Random _random = new Random();
	}
}
