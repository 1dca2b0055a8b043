/*
 * A multi-line provider that falls back to engine 0's line model for any engine index beyond the
 * reels listed in the dynamic reel config. Every other index passes through to the base class
 * unchanged.
 */
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Shared.Slot.DynamicReelEngines;
using ZALVETIA.Machines.Slot.Common.LineModel;
using Evtero.Scene.V3;
using Slots.Common.Machines;
using Slots.Common.Machines.Resources;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.WinLines;

public class Slot424MultiLineProvider : MultiLineProvider
{
    private readonly DynamicReelEnginesConfig _dynamicReelEnginesConfig;

    public Slot424MultiLineProvider(int enginesCount, DynamicReelEnginesConfig dynamicReelEnginesConfig) : base(enginesCount)
    {
        _dynamicReelEnginesConfig = dynamicReelEnginesConfig;
    }
    
    protected override ReelsEngine.Lines.ILineModel CreateLineModel(int engineIndex, ContainerNode scene, IResourceFactory resourceFactory, IResourceNameConvention resourceConvention)
    {
        // With 3 entries, indexes 0 to 2 are kept and index 3 or higher becomes 0. With 0 entries,
        // Count - 1 is -1, so every non-negative index becomes 0.
        return base.CreateLineModel(engineIndex > _dynamicReelEnginesConfig.DynamicReelEngineIndexByReelId.Count - 1 ? 0 : engineIndex, scene, resourceFactory, resourceConvention);
    }
}
