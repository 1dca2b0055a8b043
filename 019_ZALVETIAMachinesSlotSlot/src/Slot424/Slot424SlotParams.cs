/*
 * Builds the Slot424 reel layout for the multi-engine slot base class, using values from
 * Slot424MainConfig. DefineSlotParams fills Params with one graphics entry per sub-engine.
 * CreateMultiLineProvider sizes the line provider from the resulting Params.Count. DefineMapReels
 * adds to ReelMappings one rectangle per reel height and a grid of 1x1 respin cells, each paired
 * with an activity detector built from the base, free-spin and respin mode conditions.
 * CreateIconEnumerator creates an icon enumerator for each engine index. Reel count, visible line
 * count, the reel height range and the scatter and wild symbols all come from the config.
 */
using Evtero;
using ReelsEngine;
using System;
using System.Collections.Generic;
using Symbol = ReelsEngine.Symbol;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Common.LineModel;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot424.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.MultiEngineEnumerator;
using ZALVETIA.Machines.Slot.Slot.Slot424.ReelEngine;
using ZALVETIA.Machines.Shared.Slot.DynamicReelEngines;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.Slot.Slot424.WinLines;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot424
{
    internal class Slot424SlotParams : MultiEngineSlotParams
    {
        private readonly Slot424EngineActivator _engineActivator;
        private readonly IFeaturesErrorsEventStream _featuresErrorsEventStream;
        private readonly IEventAggregator _eventAggregator;
        private readonly Slot424MainConfig _config;
        /// <summary>
        /// Passed only to the icon enumerators created in CreateIconEnumerator.
        /// </summary>
        private readonly DynamicReelEnginesConfigController _dynamicReelEnginesConfigController;
        private readonly IConditionProvider _conditionProvider;
        private readonly IResponseProvider<Slot424MaasSpinModel> _spinModel;
        private readonly IResponseProvider<Slot424MaasStartGameModel> _startModel;
        /// <summary>
        /// Passed only to the line provider created in CreateMultiLineProvider.
        /// </summary>
        private readonly DynamicReelEnginesConfig _dynamicReelEnginesConfig;

        /// <summary>
        /// The visible grid is ReelCount columns by LineCount rows, so for example 5 and 6 in
        /// config give a 5x6 view.
        /// </summary>
        protected override Size ViewReelsSize => new Size(_config.ParamsConfig.ReelCount, _config.ParamsConfig.LineCount);

        public Slot424SlotParams(
            IFeaturesErrorsEventStream featuresErrorsEventStream,
            IEventAggregator eventAggregator,
            Slot424MainConfig config,
            DynamicReelEnginesConfigController dynamicReelEnginesConfigController,
            IConditionProvider conditionProvider,
            IResponseProvider<Slot424MaasSpinModel> spinModel,
            IResponseProvider<Slot424MaasStartGameModel> startModel,
            Slot424EngineActivator engineActivator,
            DynamicReelEnginesConfig dynamicReelEnginesConfig)
            : base(-1, -1)
        {
            _featuresErrorsEventStream = featuresErrorsEventStream;
            _eventAggregator = eventAggregator;
            _config = config;
            _dynamicReelEnginesConfigController = dynamicReelEnginesConfigController;
            _conditionProvider = conditionProvider;
            _spinModel = spinModel;
            _startModel = startModel;
            _engineActivator = engineActivator;
            _dynamicReelEnginesConfig = dynamicReelEnginesConfig;

            UseGlobalProviderFactory = true;

            FooterType = FooterType.Slot424;
            // ReelCount and LineCount are set here from config, rather than through the base
            // constructor, which receives -1 for both.
            ReelCount = _config.ParamsConfig.ReelCount;
            LineCount = _config.ParamsConfig.LineCount;
            // Each configured free-spin symbol becomes a scatter IconDescr with 1 as its second
            // argument, and wild icons are built the same way. GetSymbolGraphicsSlotParams repeats
            // these conversions for every sub-engine entry.
            ScatterIcons = _config.IconsConfig.FreeSpinSymbols.ConvertAll<IconDescr>(x => new IconDescr(x, 1));
            WildIcons = _config.IconsConfig.WildIcons.ConvertAll<IconDescr>(x => new IconDescr(x, 1));
            SuperSymbols = new List<Symbol>();
        }

        protected override void DefineSlotParams()
        {
            // The first 20 entries are five groups with heights 6, 5, 4 and 3, each one reel wide.
            // These values are fixed in code and do not follow ReelCount or the configured height
            // range.
            Params.Add(GetSymbolGraphicsSlotParams(1, 6));
            Params.Add(GetSymbolGraphicsSlotParams(1, 5));
            Params.Add(GetSymbolGraphicsSlotParams(1, 4));
            Params.Add(GetSymbolGraphicsSlotParams(1, 3));
            
            Params.Add(GetSymbolGraphicsSlotParams(1, 6));
            Params.Add(GetSymbolGraphicsSlotParams(1, 5));
            Params.Add(GetSymbolGraphicsSlotParams(1, 4));
            Params.Add(GetSymbolGraphicsSlotParams(1, 3));
            
            Params.Add(GetSymbolGraphicsSlotParams(1, 6));
            Params.Add(GetSymbolGraphicsSlotParams(1, 5));
            Params.Add(GetSymbolGraphicsSlotParams(1, 4));
            Params.Add(GetSymbolGraphicsSlotParams(1, 3));
            
            Params.Add(GetSymbolGraphicsSlotParams(1, 6));
            Params.Add(GetSymbolGraphicsSlotParams(1, 5));
            Params.Add(GetSymbolGraphicsSlotParams(1, 4));
            Params.Add(GetSymbolGraphicsSlotParams(1, 3));
            
            Params.Add(GetSymbolGraphicsSlotParams(1, 6));
            Params.Add(GetSymbolGraphicsSlotParams(1, 5));
            Params.Add(GetSymbolGraphicsSlotParams(1, 4));
            Params.Add(GetSymbolGraphicsSlotParams(1, 3));

            // Then, for each reel, one 1x1 entry is added per cell of every height from
            // MaxIconsOnReel down to MinIconsOnReel. For example, 5 reels with heights 6 to 3 add
            // 5 x (6+5+4+3) = 90 entries, for 110 in total.
            for (var i = 0; i < _config.ParamsConfig.ReelCount; i++)
            {
                for (var j = _config.IconsConfig.MaxIconsOnReel; j >= _config.IconsConfig.MinIconsOnReel; j--)
                {
                    // k only counts, so each pass adds the same 1x1 entry, giving j entries for
                    // height j.
                    for (var k = j; k > 0; k--)
                    {
                        Params.Add(GetSymbolGraphicsSlotParams(1, 1));
                    }
                }
            }
        }

        protected override MultiLineProvider CreateMultiLineProvider()
        {
            // The provider receives Params.Count, so any entry added to or removed from
            // DefineSlotParams changes the count it is built with.
            return new Slot424MultiLineProvider(Params.Count, _dynamicReelEnginesConfig);
        }

        protected override void DefineMapReels()
        {
            // The three mode conditions are looked up by name. Each adapter is created once, and
            // the same instances are shared by every detector built below; the respin detectors
            // also share the single respins adapter.
            var mainActivityDetectors = _conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsBaseGameMode");
            var freespinsActivityDetectors = _conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsFreeSpinMode");
            var mainActivityConditionEngineAdapter = new ActivityConditionEngineAdapter(mainActivityDetectors);
            var freespinsActivityConditionEngineAdapter = new ActivityConditionEngineAdapter(freespinsActivityDetectors);
            var respins = new ActivityConditionEngineAdapter(_conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsRespinsMode"));
            for (var i = 0; i < _config.ParamsConfig.ReelCount; i++)
            {
                for (var j = _config.IconsConfig.MaxIconsOnReel; j >= _config.IconsConfig.MinIconsOnReel; j--)
                {
                    // Each reel gets one mapping per height from MaxIconsOnReel down to
                    // MinIconsOnReel, anchored at row 0 of column i. The same size is used for the
                    // rectangle and the reel size, and the composite detector also receives the
                    // reel index and that height.
                    var reelSize = new Size(1, j);
                    ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(new Vector2D(i, 0), reelSize), reelSize, WinLinesMapping.Wrong, new Slot424CompositeActivityEngineDetector(i, reelSize.Height, _featuresErrorsEventStream, _eventAggregator, _startModel, _spinModel, respins, mainActivityConditionEngineAdapter, freespinsActivityConditionEngineAdapter)));
                }
            }

            // The 1x1 respin cells use fixed bounds: 5 columns and, for j from 5 down to 2, rows 0
            // through j inclusive. That gives 6+5+4+3 = 18 cells per column and 90 in total,
            // independent of the config values used above.
            for (var i = 0; i < 5; i++)
            {
                for (var j = 5; j > 1; j--)
                {
                    for (var k = 0; k <= j; k++)
                    {
                        // ReelMappings.Count is evaluated as an argument before Add runs, so each
                        // respin detector receives the index its own mapping will take. That index
                        // counts every composite mapping added earlier.
                        ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(i, k, 1, 1), new Size(1, 1), WinLinesMapping.Wrong, new Slot424RespinActivityEngineDetector(ReelMappings.Count, respins, _engineActivator)));
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new DefaultGraphicsSlotParams for one sub-engine of reelCount by lineCount,
        /// with no bonus or super symbols. The scatter and wild lists are converted from config
        /// afresh on every call, so no two entries share a list instance.
        /// </summary>
        private IGraphicsSlotParams GetSymbolGraphicsSlotParams(int reelCount, int lineCount)
        {
            return new DefaultGraphicsSlotParams()
            {
                ReelCount = reelCount,
                LineCount = lineCount,
                BonusIcons = new List<IconDescr>(),
                ScatterIcons = _config.IconsConfig.FreeSpinSymbols.ConvertAll<IconDescr>(x => new IconDescr(x, 1)),
                WildIcons = _config.IconsConfig.WildIcons.ConvertAll<IconDescr>(x => new IconDescr(x, 1)),
                SuperSymbols = new List<Symbol>(),
                ResourceConvention = new MultiEngineResourceNameConvention()
            };
        }

        protected override IIconEnumerator CreateIconEnumerator(int engineIndex, int slotColumns, int slotRows)
        {
            // Called with each engine's index and dimensions; every enumerator receives the same
            // icons config and dynamic reel engines controller.
            return new Slot424MultiEngineIconEnumerator(engineIndex, slotColumns, slotRows, _config.IconsConfig, _dynamicReelEnginesConfigController, _featuresErrorsEventStream, _eventAggregator);
        }
    }
}
