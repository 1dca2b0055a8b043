/*
 * Sets up Slot408's reel parameters. The constructor copies the reel and line counts from the main
 * config and marks scatter and wild icons as IconDescr(1, 1) and IconDescr(2, 1). DefineSlotParams
 * adds one graphics parameter set with a fixed 5 by 3 layout and the same scatter and wild icons.
 * DefineMapReels adds one mapping that spans the whole view.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.Slot.Slot408.Configs;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot408
{
	internal class Slot408SlotParams : MultiEngineSlotParams
	{
		private readonly Slot408MainConfig _config;
		private readonly IConditionProvider _conditionProvider;

		public Slot408SlotParams(Slot408MainConfig config, IConditionProvider conditionProvider) : base(-1, -1)
		{
			_config = config;
			_conditionProvider = conditionProvider;

			UseGlobalProviderFactory = true;
			FooterType = FooterType.MaasButton;
			ReelCount = _config.ParamsConfig.ReelCount;
			LineCount = _config.ParamsConfig.LineCount;
			ScatterIcons = new List<IconDescr>() { new IconDescr(1, 1) };
			WildIcons = new List<IconDescr>() { new IconDescr(2, 1) };
		}

		/// <summary>
		/// Derived from the config on each read, while the graphics params below use the literal 5
		/// and 3, so changing one does not change the other.
		/// </summary>
		protected override Size ViewReelsSize => new Size(_config.ParamsConfig.ReelCount, _config.ParamsConfig.LineCount);

		protected override void DefineSlotParams()
		{
			Params.Add(GetSymbolGraphicsSlotParams(5, 3));
		}

		protected override void DefineMapReels()
		{
			// 3 raised to the 5th is 243; this count is passed to a single WinLinesMapping that
			// starts at 1.
			int combinationCount = ZALVETIA.Machines.Shared.Utils.Pow(3, 5);
			// The rectangle covers the full ViewReelsSize, and AlwaysActiveEngineDetector is
			// paired with this single mapping.
			ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(ViewReelsSize), ViewReelsSize,
				new WinLinesMapping(1, combinationCount), new AlwaysActiveEngineDetector()));
		}

		private IGraphicsSlotParams GetSymbolGraphicsSlotParams(int reelCount, int lineCount)
		{
			return new DefaultGraphicsSlotParams
			{
				ReelCount = reelCount,
				LineCount = lineCount,
				BonusIcons = new List<IconDescr> { },
				ScatterIcons = new List<IconDescr> { new IconDescr(1, 1) },
				WildIcons = new List<IconDescr> { new IconDescr(2, 1) },
				ResourceConvention = new MultiEngineResourceNameConvention()
			};
		}
	}
}
