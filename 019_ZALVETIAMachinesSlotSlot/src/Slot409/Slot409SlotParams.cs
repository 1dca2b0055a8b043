/*
 * Builds the reel layout of a multi-engine slot: one graphics parameter entry per reel engine and
 * one reel mapping per engine area, each area gated by a named spin condition. DefineSlotParams
 * fills Params with thirteen entries and DefineMapReels fills ReelMappings with thirteen mappings.
 * Their sizes line up: for example, the two 1x3 entries match the 1x3 free-spin side mappings.
 * CreateIconEnumerator picks an enumerator by engine index, and CreateMultiLineProvider builds the
 * line provider from Params. The grid size comes from the injected config, but the columns and
 * rows of the free-spin and respin areas are fixed numbers.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.Common.LineModel;
using ZALVETIA.Machines.Slot.Slot.Slot379;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.IconEnumerator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot409;

internal class Slot409SlotParams : MultiEngineSlotParams
{
    private readonly Slot409ReelEnginesConfig _enginesConfig;
    private readonly IConditionProvider _conditionProvider;
    private readonly Slot409ParamsConfig _paramsConfig;
    private readonly Slot409IconsConfig _iconsConfig;

    /// <summary>
    /// The visible grid is ReelCount reels wide and LineCount rows high; the regular mapping and
    /// every respin mapping use it as their size.
    /// </summary>
    protected override Size ViewReelsSize => new(_paramsConfig.ReelCount, _paramsConfig.LineCount);

    public Slot409SlotParams(Slot409ReelEnginesConfig enginesConfig, IConditionProvider conditionProvider, Slot409ParamsConfig paramsConfig, Slot409IconsConfig iconsConfig)
        : base(-1, -1)
    {
        _enginesConfig = enginesConfig;
        _conditionProvider = conditionProvider;
        _paramsConfig = paramsConfig;
        _iconsConfig = iconsConfig;
    }

    public override IResourceNameConvention CreateResourceConvention() => new Slot409ResourceNameConvention();

    /// <summary>
    /// The line provider is built from Params, the list that DefineSlotParams fills with the engine
    /// entries.
    /// </summary>
    protected override MultiLineProvider CreateMultiLineProvider()
        => new Slot379MultiLineProvider(Params);

    protected override ReelsEngine.IIconEnumerator CreateIconEnumerator(int engineIndex, int slotColumns, int slotRows)
    {
        // The free-spin big-icon engine gets the default enumerator. Every other engine uses the
        // game's own enumerator, built from the icon config. Each is of its own engine's reels and rows.
        if (engineIndex == _enginesConfig.FreeSpinBigIconEngineId)
            return new DefaultIconEnumerator(slotColumns, slotRows);

        return new Slot409IconEnumerator(slotColumns, slotRows, _iconsConfig);
    }
    
    protected override void DefineSlotParams()
    {
        // Entry 0 is the full visible grid; entries 1 and 2 are single reels of three rows, the
        // same size as the free-spin left and right mappings.
        Params.Add(GetSymbolGraphicsSlotParams(_paramsConfig.ReelCount, _paramsConfig.LineCount));
        Params.Add(GetSymbolGraphicsSlotParams(1, 3));
        Params.Add(GetSymbolGraphicsSlotParams(1, 3));

        // Entry 3 is a one-cell giant reel with its own scatter and wild ids, matching the 1x1
        // free-spin middle mapping.
        Params.Add(CreateGiantReelGameParams(1, 1));
        // Entries 4 to 12 are nine one-row respin grids, each ReelCount wide and with no scatter,
        // wild or bonus icons. They match the nine respin row mappings: three single and six
        // double.
        Params.Add(CreateReSpinGameParams(_paramsConfig.ReelCount, 1));
        Params.Add(CreateReSpinGameParams(_paramsConfig.ReelCount, 1));
        Params.Add(CreateReSpinGameParams(_paramsConfig.ReelCount, 1));
        Params.Add(CreateReSpinGameParams(_paramsConfig.ReelCount, 1));
        Params.Add(CreateReSpinGameParams(_paramsConfig.ReelCount, 1));
        Params.Add(CreateReSpinGameParams(_paramsConfig.ReelCount, 1));
        Params.Add(CreateReSpinGameParams(_paramsConfig.ReelCount, 1));
        Params.Add(CreateReSpinGameParams(_paramsConfig.ReelCount, 1));
        Params.Add(CreateReSpinGameParams(_paramsConfig.ReelCount, 1));
    }

    protected override void DefineMapReels()
    {
        // Each detector wraps one named response condition and is the activity check of the
        // mappings given it; one detector instance is shared by all mappings of its mode.
        var regularSpinsDetector = new ActivityConditionEngineAdapter(_conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsRegularSpins"));

        // The line count is LineCount raised to ReelCount. With 5 reels and 3 rows that is 3^5 =
        // 243.
        var linesCount = Utils.Pow(_paramsConfig.LineCount, _paramsConfig.ReelCount);
        // Only the regular mapping covers the whole grid and carries win lines, built from 1 and
        // linesCount; every other mapping passes WinLinesMapping.Wrong.
        var regularMapping = new MultiEngineReelMapping(
            new Rectangle(ViewReelsSize),
            ViewReelsSize,
            new WinLinesMapping(1, linesCount),
            regularSpinsDetector);
        ReelMappings.Add(regularMapping);
        
        var freeSpinsDetector = new ActivityConditionEngineAdapter(_conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsFreeSpinMode"));
        // Free spins use three areas by their rectangles: column 0 and column 4, each one reel of
        // three rows, and a single cell at column 1, row 0.
        var freeSpinsLeftMapping = new MultiEngineReelMapping(
            new Rectangle(0, 0, 1, 3),
            new Size(1, 3),
            WinLinesMapping.Wrong,
            freeSpinsDetector);
        ReelMappings.Add(freeSpinsLeftMapping);
        var freeSpinsRightMapping = new MultiEngineReelMapping(
            new Rectangle(4, 0, 1, 3),
            new Size(1, 3),
            WinLinesMapping.Wrong,
            freeSpinsDetector);
        ReelMappings.Add(freeSpinsRightMapping);
        var freeSpinsMiddleMapping = new MultiEngineReelMapping(
            new Rectangle(1, 0, 1, 1),
            new Size(1, 1),
            WinLinesMapping.Wrong,
            freeSpinsDetector);
        ReelMappings.Add(freeSpinsMiddleMapping);
        
        var singleRsDetector = new ActivityConditionEngineAdapter(_conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsSingleRsGridMode"));
        // Single respin mode splits the grid into three one-row strips, rows 0, 1 and 2, each five
        // cells wide, while each mapping keeps the full grid as its size.
        var singleRsFirstRowMapping = new MultiEngineReelMapping(
            new Rectangle(0, 0, 5, 1),
            ViewReelsSize,
            WinLinesMapping.Wrong,
            singleRsDetector);
        ReelMappings.Add(singleRsFirstRowMapping);
        var singleRsSecondRowMapping = new MultiEngineReelMapping(
            new Rectangle(0, 1, 5, 1),
            ViewReelsSize,
            WinLinesMapping.Wrong,
            singleRsDetector);
        ReelMappings.Add(singleRsSecondRowMapping);
        var singleRsThirdRowMapping = new MultiEngineReelMapping(
            new Rectangle(0, 2, 5, 1),
            ViewReelsSize,
            WinLinesMapping.Wrong,
            singleRsDetector);
        ReelMappings.Add(singleRsThirdRowMapping);
        
        var doubleRsDetector = new ActivityConditionEngineAdapter(_conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsDoubleRsGridMode"));
        var doubleRsFirstRowMapping = new MultiEngineReelMapping(
            new Rectangle(0, 0, 5, 1),
            ViewReelsSize,
            WinLinesMapping.Wrong,
            doubleRsDetector);
        ReelMappings.Add(doubleRsFirstRowMapping);
        var doubleRsSecondRowMapping = new MultiEngineReelMapping(
            new Rectangle(0, 1, 5, 1),
            ViewReelsSize,
            WinLinesMapping.Wrong,
            doubleRsDetector);
        ReelMappings.Add(doubleRsSecondRowMapping);
        var doubleRsThirdRowMapping = new MultiEngineReelMapping(
            new Rectangle(0, 2, 5, 1),
            ViewReelsSize,
            WinLinesMapping.Wrong,
            doubleRsDetector);
        ReelMappings.Add(doubleRsThirdRowMapping);
        
        // The last three double-respin strips start at column 5, so they address a second
        // five-column grid to the right of the first; together the six strips cover columns 0 to 9
        // in rows 0 to 2.
        var doubleRsFourthRowMapping = new MultiEngineReelMapping(
            new Rectangle(5, 0, 5, 1),
            ViewReelsSize,
            WinLinesMapping.Wrong,
            doubleRsDetector);
        ReelMappings.Add(doubleRsFourthRowMapping);
        var doubleRsFifthRowMapping = new MultiEngineReelMapping(
            new Rectangle(5, 1, 5, 1),
            ViewReelsSize,
            WinLinesMapping.Wrong,
            doubleRsDetector);
        ReelMappings.Add(doubleRsFifthRowMapping);
        var doubleRsSixthRowMapping = new MultiEngineReelMapping(
            new Rectangle(5, 2, 5, 1),
            ViewReelsSize,
            WinLinesMapping.Wrong,
            doubleRsDetector);
        ReelMappings.Add(doubleRsSixthRowMapping);
    }

    /// <summary>
    /// The helpers differ in their icon lists. This one marks scatter id 13 and wild id 1, the
    /// giant-reel helper marks scatter 79 and wild 68, and the respin helper leaves all three lists
    /// empty. The bonus list is empty in every helper.
    /// </summary>
    private IGraphicsSlotParams GetSymbolGraphicsSlotParams(int reelCount, int lineCount)
    {
        return new DefaultGraphicsSlotParams
        {
            ReelCount = reelCount,
            LineCount = lineCount,
            BonusIcons = new List<IconDescr>(),
            ScatterIcons = new List<IconDescr>()
            {
                new (13, 1)
            },
            WildIcons = new List<IconDescr>()
            {
                new (1, 1)
            },
            ResourceConvention = new MultiEngineResourceNameConvention()
        };
    }
    
    private IGraphicsSlotParams CreateGiantReelGameParams(int reelCount, int lineCount)
    {
        return new DefaultGraphicsSlotParams
        {
            ReelCount = reelCount,
            LineCount = lineCount,
            ScatterIcons = new List<IconDescr>()
            {
                new (79, 1)
            },
            WildIcons = new List<IconDescr>()
            {
                new (68, 1)
            },
            BonusIcons = new List<IconDescr>(),
            ResourceConvention = new MultiEngineResourceNameConvention()
        };
    }

    /// <summary>
    /// This helper returns the concrete type while the other two return the interface; Params.Add
    /// takes both.
    /// </summary>
    private DefaultGraphicsSlotParams CreateReSpinGameParams(int reelCount, int lineCount)
    {
        return new DefaultGraphicsSlotParams
        {
            ReelCount = reelCount,
            LineCount = lineCount,
            ScatterIcons = new List<IconDescr>(),
            WildIcons = new List<IconDescr>(),
            BonusIcons = new List<IconDescr>(),
            ResourceConvention = new MultiEngineResourceNameConvention()
        };
    }
}
