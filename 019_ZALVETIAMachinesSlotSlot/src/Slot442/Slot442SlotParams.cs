/*
 * Builds the layout parameters for a multi-engine reel setup: one main engine covering the whole
 * visible grid, plus one single-cell engine for every grid position. The constructor copies reel
 * and row counts and icon lists from the config. DefineSlotParams adds graphics entries: one
 * symbol entry, then one 1x1 entry per cell. DefineMapReels adds reel mappings in the same shape:
 * the full-grid mapping first, then one mapping per cell. Both loops run ReelCount * LineCount
 * times, so changing one count changes the number of entries in both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.ReelEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Ext;
using ReelsEngine;
using Slots.Common.Utils;
using Symbol = ReelsEngine.Symbol;

namespace ZALVETIA.Machines.Slot.Slot.Slot442;

internal class Slot442SlotParams : MultiEngineSlotParams
{
    private readonly Slot442MainConfig _config;
    private readonly IConditionProvider _conditionProvider;

    /// <summary>
    /// Width is the reel count and height is the row count, so a config of 5 reels and 3 rows gives
    /// a 5x3 view that the full-grid mapping below covers.
    /// </summary>
    protected override Size ViewReelsSize => new (
        _config.ParamsConfig.ReelCount,
        _config.ParamsConfig.LineCount);


    public Slot442SlotParams(Slot442MainConfig config, IConditionProvider conditionProvider) : base(-1, -1)
    {
        _config = config;
        _conditionProvider = conditionProvider;

        UseGlobalProviderFactory = true;
        FooterType = FooterType.Wager;

        // These are set from the config after the base constructor runs, so they replace whatever
        // the base arguments set up.
        ReelCount = _config.ParamsConfig.ReelCount;
        LineCount = _config.ParamsConfig.LineCount;

        ScatterIcons = _config.Icons.FreeSpinSymbols.ConvertAll(x => new IconDescr(x));
        WildIcons = _config.Icons.WildIcons.ConvertAll(x => new IconDescr(x));

        // The tall wild is the only super symbol, paired with the row count from the config.
        SuperSymbols = new List<Symbol>
        {
            new(_config.Icons.TallWildSymbol, _config.ParamsConfig.LineCount),
        };
    }

    public override IResourceNameConvention CreateResourceConvention()
    {
        return new Slot442ResourceNameConvention();
    }

    protected override void DefineSlotParams()
    {
        // The symbol entry uses fixed dimensions rather than the config's counts; only the
        // per-cell loop below follows the config.
        Params.Add(GetSymbolGraphicsSlotParams(6, 5));

        // There is one 1x1 graphics entry per visible cell, so 5 reels by 3 rows adds 15 entries
        // after the symbol entry.
        for (var i = 0; i < _config.ParamsConfig.ReelCount * _config.ParamsConfig.LineCount; i++)
        {
            Params.Add(GetIndividualGraphicsSlotParams(1, 1));
        }
    }

    protected override void DefineMapReels()
    {
        // Conditions are looked up by name from the provider, so each name must match a registered
        // condition.
        var isBaseGameMode = _conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsBaseGameMode");
        var isFreeSpinMode = _conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsFreeSpinMode");
        var isBaseGameDetector = new ActivityConditionEngineAdapter(isBaseGameMode);
        var isFreeSpinModeDetector = new ActivityConditionEngineAdapter(isFreeSpinMode);

        var isRespinsMode = _conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsRespinsMode");
        var reSpinDetector = new ActivityConditionEngineAdapter(isRespinsMode);
        // The main mapping's detector joins the re-spin, base-game and free-spin detectors through
        // ActiveOnAny, while the per-cell mappings below receive only the re-spin detector.
        var engineModeDetector = new Slot442CompositeActivityEngineDetector(reSpinDetector, isBaseGameDetector, isFreeSpinModeDetector)
            .ActiveOnAny();

        // The first mapping spans the full view rectangle and is the only one given a real
        // win-lines mapping.
        ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(ViewReelsSize), ViewReelsSize, new WinLinesMapping(1, 25), engineModeDetector));

        var count = _config.ParamsConfig.ReelCount * _config.ParamsConfig.LineCount;
        var linesCount = ZALVETIA.Machines.Shared.Utils.Pow(_config.ParamsConfig.ReelCount, _config.ParamsConfig.LineCount);

        // Indexes run from 0 to count - 1, so every cell gets exactly one mapping, each added
        // after the full-grid mapping.
        Enumerable.Range(0, count).ForEach(index => ReelMappings.Add(CreateSingleEngineMapping(index, linesCount, reSpinDetector)));
    }

    private MultiEngineReelMapping CreateSingleEngineMapping(int index, int linesCount, IActivityEngineDetector detector)
    {
        // Cells are numbered row by row: with 5 reels, index 7 gives x = 7 % 5 = 2 and y = 7 / 5 =
        // 1, the third reel of the second row.
        var x = index % _config.ParamsConfig.ReelCount;
        var y = index / _config.ParamsConfig.ReelCount;

        // Each single-cell engine covers one grid cell and uses WinLinesMapping.Wrong instead of a
        // line mapping.
        return new MultiEngineReelMapping(new Rectangle(x, y, 1, 1), new Size(1, 1), WinLinesMapping.Wrong, detector);
    }

    /// <summary>
    /// This is the same icon setup as the constructor's, including the tall wild super symbol, but
    /// with no bonus icons and a multi-engine resource convention.
    /// </summary>
    private IGraphicsSlotParams GetSymbolGraphicsSlotParams(int reelCount, int lineCount)
    {
        return new DefaultGraphicsSlotParams
        {
            ReelCount = reelCount,
            LineCount = lineCount,
            BonusIcons = new List<IconDescr>(),
            ScatterIcons = _config.Icons.FreeSpinSymbols.ConvertAll(x => new IconDescr(x)),
            WildIcons = _config.Icons.WildIcons.ConvertAll(x => new IconDescr(x)),
            SuperSymbols = new List<Symbol>
            {
                new(_config.Icons.TallWildSymbol, _config.ParamsConfig.LineCount),
            },
            ResourceConvention = new MultiEngineResourceNameConvention()
        };
    }

    /// <summary>
    /// This differs from the symbol entry only in having an empty super-symbol list, so one-cell
    /// entries carry no tall wild.
    /// </summary>
    private IGraphicsSlotParams GetIndividualGraphicsSlotParams(int reelCount, int lineCount)
    {
        return new DefaultGraphicsSlotParams
        {
            ReelCount = reelCount,
            LineCount = lineCount,
            BonusIcons = new List<IconDescr>(),
            ScatterIcons = _config.Icons.FreeSpinSymbols.ConvertAll(x => new IconDescr(x)),
            WildIcons = _config.Icons.WildIcons.ConvertAll(x => new IconDescr(x)),
            SuperSymbols = new List<Symbol>(),
            ResourceConvention = new MultiEngineResourceNameConvention()
        };
    }
}
