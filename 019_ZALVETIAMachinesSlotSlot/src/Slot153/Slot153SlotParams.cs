/*
 * Lays out nine 5 by 3 reel engines on a 10 by 12 portrait view. The first two mappings cover the
 * same top-left region, one with FreeSpinsInactivityEngineDetector and the other with
 * FreeSpinsActivityEngineDetector. The remaining seven fill the other cells of a two-wide,
 * four-high grid, all with FreeSpinsActivityEngineDetector. Every engine gets identical graphics
 * params and the same kind of icon enumerator, built with the free-spins wild icon id.
 */
using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot119;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.Slot153;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors.FreeSpins;
using Evtero;
using ReelsEngine;
using Slots.Common.Screen;
using ContentSystem;

namespace ZALVETIA.Machines.Slot.Slot.Slot153
{
	internal class Slot153SlotParams: MultiEngineSlotParams
	{
		private readonly Slot153Config _slotConfig;

		public Slot153SlotParams(Slot153Config slotConfig) : base(5, 3)
		{
			_slotConfig = slotConfig;
		}

		protected override void DefineSlotParams()
		{
			// Nine identical entries, the same count as the reel mappings in DefineMapReels.
			Params.Add(GetSlotParams());
			Params.Add(GetSlotParams());
			Params.Add(GetSlotParams());

			Params.Add(GetSlotParams());
			Params.Add(GetSlotParams());
			Params.Add(GetSlotParams());

			Params.Add(GetSlotParams());
			Params.Add(GetSlotParams());
			Params.Add(GetSlotParams());
		}

		/// <summary>
		/// Builds a new instance and icon list on each call, so the nine entries share no objects;
		/// every bonus cash icon id is wrapped in an IconDescr.
		/// </summary>
		private DefaultGraphicsSlotParams GetSlotParams()
		{
			return new DefaultGraphicsSlotParams
			{
				SlotRows = 3,
				SlotColumns = 5,
				BonusIcons = _slotConfig.BonusGameCashIcons.Select(x => new IconDescr(x, 1)).ToList(),
				ResourceConvention = new MultiEngineResourceNameConvention()
			};
		}

		protected override IIconEnumerator CreateIconEnumerator(int engineIndex, int slotColumns, int slotRows)
		{
			return new Slot119IconEnumerator(slotColumns, slotRows, _slotConfig.FreeSpinsWildIconId);
		}

		protected override void DefineMapReels()
		{
			const int columns = 5;
			const int rows = 3;

			// Regions are (x, y, width, height) in view cells: x is 0 or 5 and y steps by 3, so
			// the bottom-right engine sits at (5, 9) and reaches the 10 by 12 edge. Win line
			// starts step by 40 from 1 to 281, matching the count of 40 each.
			ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 0, columns, rows), ViewReelsSize, new WinLinesMapping(1, 40), new FreeSpinsInactivityEngineDetector()));
			ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 0, columns, rows), ViewReelsSize, new WinLinesMapping(1, 40), new FreeSpinsActivityEngineDetector()));

			ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(columns, 0, columns, rows), ViewReelsSize, new WinLinesMapping(41, 40), new FreeSpinsActivityEngineDetector()));

			ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, rows, columns, rows), ViewReelsSize, new WinLinesMapping(81, 40), new FreeSpinsActivityEngineDetector()));

			ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(columns, rows, columns, rows), ViewReelsSize, new WinLinesMapping(121, 40), new FreeSpinsActivityEngineDetector()));

			ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, rows * 2, columns, rows), ViewReelsSize, new WinLinesMapping(161, 40), new FreeSpinsActivityEngineDetector()));

			ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(columns, rows * 2, columns, rows), ViewReelsSize, new WinLinesMapping(201, 40), new FreeSpinsActivityEngineDetector()));

			ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, rows * 3, columns, rows), ViewReelsSize, new WinLinesMapping(241, 40), new FreeSpinsActivityEngineDetector()));

			ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(columns, rows * 3, columns, rows), ViewReelsSize, new WinLinesMapping(281, 40), new FreeSpinsActivityEngineDetector()));
		}

		/// <summary>
		/// Two 5-column engines side by side and four 3-row engines stacked.
		/// </summary>
		protected override Size ViewReelsSize
		{
			get { return new Size(10, 12); }
		}

		public override GameOrientation InitialSlotOrientation
		{
			get { return GameOrientation.Portrait; }
		}
	}
}
