/*
 * Describes the machine's reels to the multi-engine infrastructure. The constructor copies the
 * sizes and the scatter and wild icons from the main config. DefineSlotParams adds one graphics
 * description per engine, and DefineMapReels adds one view mapping per engine, each gated by a
 * game-mode condition from the condition provider. Both define methods add their entries in the
 * same order and count: two full-view engines, then one engine per view row. Adding an engine to
 * one list means adding it to the other at the same place.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot455.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot455.ReelEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot455
{
    /// <summary>
    /// The machine's reel engines, as its switcher config shows them by game mode: the regular engine (0) over the whole
    /// view in the base game and free spins but not in re-spins (its composite detector), the free spins' engine (1)
    /// over the whole view in free spins, and the re-spins' engines (2, 3, 4) in re-spins, one a row of the view (the
    /// rows are an invented reading: no file gives the re-spins' layout). No engine maps win lines, as Slot450's.
    /// </summary>
    internal class Slot455SlotParams : MultiEngineSlotParams
    {
        private readonly Slot455MainConfig _config;
        private readonly IConditionProvider _conditionProvider;

        /// <summary>
        /// Width is the reel count and height the line count; for example, 5 reels and 3 lines give
        /// a 5×3 view.
        /// </summary>
        protected override Size ViewReelsSize => new Size(_config.ParamsConfig.ReelCount, _config.ParamsConfig.LineCount);

        public Slot455SlotParams(Slot455MainConfig config, IConditionProvider conditionProvider) : base(-1, -1)
        {
            _config = config;
            _conditionProvider = conditionProvider;
            UseGlobalProviderFactory = true;
            FooterType = FooterType.Free;
            ReelCount = _config.ParamsConfig.ReelCount;
            LineCount = _config.ParamsConfig.LineCount;
            // ConvertAll builds a new IconDescr list from the config ids, so later changes to it
            // leave the config's lists untouched.
            ScatterIcons = _config.Icons.ScatterIcons.ConvertAll(x => new IconDescr(x));
            WildIcons = _config.Icons.WildIcons.ConvertAll(x => new IconDescr(x));
            SuperSymbols = new List<Symbol>();
        }

        protected override void DefineSlotParams()
        {
            Params.Add(GetSymbolGraphicsSlotParams(_config.ParamsConfig.ReelCount, _config.ParamsConfig.LineCount));
            Params.Add(GetSymbolGraphicsSlotParams(_config.ParamsConfig.ReelCount, _config.ParamsConfig.LineCount));
            // Adds one single-line engine per view row; with 5 reels and 3 lines this adds three
            // 5×1 descriptions after the two 5×3 ones, five entries in all.
            for (var line = 0; line < _config.ParamsConfig.LineCount; line++)
            {
                Params.Add(GetSymbolGraphicsSlotParams(_config.ParamsConfig.ReelCount, 1));
            }
        }

        protected override void DefineMapReels()
        {
            var isBaseGame = new ActivityConditionEngineAdapter(
                _conditionProvider.GetCondition<IResponseCondition<SpinResponse>>(Slot455ConditionConstants.IsBaseGameMode));
            var isFreeSpins = new ActivityConditionEngineAdapter(
                _conditionProvider.GetCondition<IResponseCondition<SpinResponse>>(Slot455ConditionConstants.IsFreeSpinMode));
            var isReSpins = new ActivityConditionEngineAdapter(
                _conditionProvider.GetCondition<IResponseCondition<SpinResponse>>(Slot455ConditionConstants.IsRespinsMode));

            // Each of the three conditions is wrapped once and shared, so the same isFreeSpins and
            // isReSpins adapters gate several mappings.
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(ViewReelsSize), ViewReelsSize, WinLinesMapping.Wrong,
                new Slot455CompositeActivityEngineDetector(isReSpins, isBaseGame, isFreeSpins).ActiveOnAny(true)));
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(ViewReelsSize), ViewReelsSize, WinLinesMapping.Wrong, isFreeSpins));
            var rowSize = new Size(_config.ParamsConfig.ReelCount, 1);
            for (var line = 0; line < _config.ParamsConfig.LineCount; line++)
            {
                ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, line, _config.ParamsConfig.ReelCount, 1), rowSize,
                    WinLinesMapping.Wrong, isReSpins));
            }
        }

        /// <summary>
        /// Builds a fresh description on each call, with no bonus icons or super symbols and the
        /// multi-engine resource naming.
        /// </summary>
        private IGraphicsSlotParams GetSymbolGraphicsSlotParams(int reelCount, int lineCount)
        {
            return new DefaultGraphicsSlotParams
            {
                ReelCount = reelCount,
                LineCount = lineCount,
                BonusIcons = new List<IconDescr>(),
                ScatterIcons = _config.Icons.ScatterIcons.ConvertAll(x => new IconDescr(x)),
                WildIcons = _config.Icons.WildIcons.ConvertAll(x => new IconDescr(x)),
                SuperSymbols = new List<Symbol>(),
                ResourceConvention = new MultiEngineResourceNameConvention()
            };
        }
    }
}
