/*
 * Lays out four engines over a 5 by 3 view. Engine 0 covers the whole area with a win lines
 * mapping and is detected as inactive during respins. Engines 1 to 3 each cover one row, have no
 * valid win lines and are active during respins. Params entries line up with ReelMappings by
 * index: symbol graphics for engine 0, then one-row default graphics with wild icon 2 for the
 * rest. Engine 0 also gets its own symbol enumerator.
 */
using ContentSystem.Scenes;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using ReelsEngine;
using System.Collections.Generic;
using Evtero.Ext;
namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
	internal class Slot200SlotParams : MultiEngineSlotParams
	{
		public const int ReelCount = 5;

		public const int LineCount = 3;

		private const int ReplacementIconId = 5;

		protected override Size ViewReelsSize => new Size(5, 3);

		public Slot200SlotParams()
			: base(5, 3)
		{
			// Super symbol 12 is registered both here and in the symbol graphics params for engine
			// 0.
			base.SuperSymbols.Add(new Symbol(12, 3, 1));
			base.SceneVersion = SceneVersion.V3;
		}

		/// <summary>
		/// The order matters: entry i describes the engine at mapping i, so engine 0 gets symbol
		/// graphics and engines 1 to 3 get one row each.
		/// </summary>
		protected override void DefineSlotParams()
		{
			Params.Add(GetSymbolGraphicsSlotParam());
			Params.Add(GetDefaultGraphicsSlotParam(1));
			Params.Add(GetDefaultGraphicsSlotParam(1));
			Params.Add(GetDefaultGraphicsSlotParam(1));
		}

		protected override void DefineMapReels()
		{
			// Rectangle(0, 0, 5, 3) spans every cell of the 5 by 3 view.
			ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 0, 5, 3), ViewReelsSize, new WinLinesMapping(1, 50), new MultiEngine.ActivityDetectors.ReSpins.ReSpinsInactivityEngineDetector()));
			Size size = new Size(5, 1);
			// The three one-row engines take rows 0, 1 and 2 of the same columns, so together they
			// tile the view engine 0 covers.
			ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 0, 5, 1), size, WinLinesMapping.Wrong, new MultiEngine.ActivityDetectors.ReSpins.ReSpinsActivityEngineDetector()));
			ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 1, 5, 1), size, WinLinesMapping.Wrong, new MultiEngine.ActivityDetectors.ReSpins.ReSpinsActivityEngineDetector()));
			ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 2, 5, 1), size, WinLinesMapping.Wrong, new MultiEngine.ActivityDetectors.ReSpins.ReSpinsActivityEngineDetector()));
		}

		private DefaultGraphicsSlotParams GetSymbolGraphicsSlotParam()
		{
			SymbolIconsSlotParams symbolParams = new SymbolIconsSlotParams
			{
				SlotColumns = 5,
				SlotRows = 3,
				BonusIcons = new List<IconDescr>(),
				LowIcons = new List<int>(3) { 9, 10, 11 },
				ResourceConvention = new MultiEngineResourceNameConvention(),
				ScatterIcons = new List<IconDescr>()
			};
			List<Symbol> list = new List<Symbol>(1);
			list.Add(new Symbol(12, 3, 1));
			symbolParams.SuperSymbols = list;
			return symbolParams;
		}

		private DefaultGraphicsSlotParams GetDefaultGraphicsSlotParam(int rowsCount)
		{
			return new DefaultGraphicsSlotParams
			{
				SlotColumns = 5,
				SlotRows = rowsCount,
				BonusIcons = new List<IconDescr>(),
				WildIcons = new List<IconDescr>(1)
				{
					new IconDescr(2, 1)
				},
				ResourceConvention = new MultiEngineResourceNameConvention()
			};
		}

		public override IResourceNameConvention CreateResourceConvention()
		{
			return new SeparatedResourceNameConvention();
		}

		protected override IIconEnumerator CreateIconEnumerator(int engineIndex, int slotColumns, int slotRows)
		{
			// Only engine 0 gets the custom enumerator; the others use the base one.
			if (engineIndex != 0)
			{
				return base.CreateIconEnumerator(engineIndex, slotColumns, slotRows);
			}
			// The lambda ignores its argument and always returns 5. Columns and rows come from the
			// base properties, not from the method's parameters.
			return new Slot200SymbolEnumerator(base.SlotColumns, base.SlotRows, base.SuperSymbols, (int i) => 5);
		}
	}
}
