/*
 * Describes the slot layout for a multi-engine machine whose reel count, line count, free spin
 * symbols and wild icons all come from Slot451MainConfig. The constructor fills the top-level
 * parameters from that config. DefineSlotParams adds the graphics parameters, and DefineMapReels
 * maps the full view and its left and right halves to activity conditions. Those conditions are
 * looked up by name from the condition provider and evaluated against spin responses, so the full
 * view is used in base game, single free spins and re-spins, and the two halves are used together
 * in double free spins.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.Slot.Slot451.IconEnumerator;
using ZALVETIA.Machines.Slot.Slot.Slot451.ReelEngine;
using Evtero;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot451
{
    internal class Slot451SlotParams : MultiEngineSlotParams
    {
        private readonly Slot451MainConfig _config;
        private readonly IConditionProvider _conditionProvider;

        /// <summary>
        /// The view size is read from the config on every access rather than cached, so it always
        /// matches ReelCount and LineCount as set in the constructor.
        /// </summary>
        protected override Size ViewReelsSize => new Size(_config.ParamsConfig.ReelCount, _config.ParamsConfig.LineCount);

        /// <summary>
        /// Whatever the base constructor does with its two -1 arguments, ReelCount and LineCount
        /// are set from the config right after it.
        /// </summary>
        public Slot451SlotParams(Slot451MainConfig config, IConditionProvider conditionProvider) 
            : base(-1, -1)
        {
            _config = config;
            _conditionProvider = conditionProvider;

            UseGlobalProviderFactory = true;
            FooterType = FooterType.MultipleWins;
            ReelCount = _config.ParamsConfig.ReelCount;
            LineCount = _config.ParamsConfig.LineCount;
            // Top-level scatter and wild descriptors take LineCount as their second argument,
            // while the per-engine graphics parameters built in GetSymbolGraphicsSlotParams pass
            // 1.
            ScatterIcons = _config.Icons.FreeSpinSymbols.ConvertAll(x => new IconDescr(x, LineCount));
            WildIcons = _config.Icons.WildIcons.ConvertAll(x => new IconDescr(x, LineCount));

            SuperSymbols = new List<Symbol>();
        }

        protected override void DefineSlotParams()
        {
            // Three identical 5-reel, 3-line entries are added, the same count as the reel
            // mappings defined in DefineMapReels.
            Params.Add(GetSymbolGraphicsSlotParams(5, 3));
            Params.Add(GetSymbolGraphicsSlotParams(5, 3));
            Params.Add(GetSymbolGraphicsSlotParams(5, 3));
        }

        protected override IIconEnumerator CreateIconEnumerator(int engineIndex, int slotColumns, int slotRows)
        {
            // Each engine gets an enumerator of its own reels and rows.
            return new Slot451IconEnumerator(slotColumns, slotRows, _config.Icons);
        }

        protected override void DefineMapReels()
        {
            // Each condition is fetched by its string key, so these names must match the keys
            // registered with the condition provider.
            var isRegularMode = _conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsBaseGameMode");
            var isSingleFreeSpinMode = _conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsSingleFreeSpinMode");
            var isDoubleFreeSpinMode = _conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsDoubleFreeSpinMode");
            var reSpinMode = _conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsRespinsMode");

            var isRegularReelsActive = new ActivityConditionEngineAdapter(isRegularMode);
            var isSingleFsReelsActive = new ActivityConditionEngineAdapter(isSingleFreeSpinMode);
            var isDoubleFsReelsActive = new ActivityConditionEngineAdapter(isDoubleFreeSpinMode);
            var isReSpinReelsActive = new ActivityConditionEngineAdapter(reSpinMode);
            
            // ActiveOnAny makes the full-view mapping active when any of re-spin, base game or
            // single free spin mode holds. Double free spin mode is left out, so that mapping is
            // inactive while the two half mappings below are active.
            var isAllFsReelsActive = new Slot451CompositeActivityEngineDetector(isReSpinReelsActive, isRegularReelsActive, isSingleFsReelsActive).ActiveOnAny();

            //Base game, single free spins and re-spins
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(ViewReelsSize), ViewReelsSize, new WinLinesMapping(1, 25), isAllFsReelsActive));

            //Double free spins, left reels
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(0, 0, 5, 3), ViewReelsSize, new WinLinesMapping(1, 25), isDoubleFsReelsActive));

            //Double free spins, right reels
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(5, 0, 5, 3), ViewReelsSize, new WinLinesMapping(1, 25), isDoubleFsReelsActive));
        }

        /// <summary>
        /// Builds one engine's graphics parameters for the given size. It has no bonus icons and no
        /// super symbols, its scatter and wild descriptors come from the config's icon lists, and
        /// it uses the multi-engine resource naming convention.
        /// </summary>
        private IGraphicsSlotParams GetSymbolGraphicsSlotParams(int reelCount, int lineCount)
        {
            return new DefaultGraphicsSlotParams()
            {
                ReelCount = reelCount,
                LineCount = lineCount,
                BonusIcons = new List<IconDescr>(),
                ScatterIcons = _config.Icons.FreeSpinSymbols.ConvertAll(x => new IconDescr(x, 1)),
                WildIcons = _config.Icons.WildIcons.ConvertAll(x => new IconDescr(x, 1)),
                SuperSymbols = new List<Symbol>(),
                ResourceConvention = new MultiEngineResourceNameConvention()
            };
        }
    }
}
