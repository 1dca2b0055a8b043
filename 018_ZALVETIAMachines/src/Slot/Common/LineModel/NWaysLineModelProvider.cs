/*
 * Builds an n-ways line model from three inputs: the line width read from the scene, a colour
 * sheet from the fixed path "slot/colorSheet.json", and symbol bounds. The bounds come from the
 * line config when one can be built, and from the frame line file otherwise. No line polylines are
 * passed on, so the model is made from bounds and colours only.
 */
using Evtero.Components;
using Evtero.Polyline;
using ReelsEngine.Lines;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Common.LineModel
{
    class NWaysLineModelProvider : DefaultLineModelProvider
    {
        public override ILineModel Create(GameComponent scene, IResourceFactory resourceFactory, IResourceNameConvention resourceConvention)
        {
            int lineWidth = GetLineWidth(scene, resourceConvention.LinesWidthName);
            PolylineSheet colorMap = resourceFactory.Load<PolylineSheet>("slot/colorSheet.json");

            LineAllocator.Builders.LineModel lineModel = CreateLineModelFromLineConfig(scene, resourceFactory, resourceConvention.LineConfigFile, lineWidth);

            // The frame line file is loaded only when no line model comes back from the config.
            if (lineModel != null)
            {
                return CreateModel(null, lineModel.SymbolsData, colorMap, lineWidth);
            }

            PolylineSheet frameLines = resourceFactory.Load<PolylineSheet>(resourceConvention.FrameLineFile);

            return CreateModel(null, frameLines, colorMap, lineWidth);
        }

        protected override ILineModel CreateModel(PolylineSheet lines, PolylineSheet symbolBounds, PolylineSheet colorMap, int lineWidth)
        {
            // The lines sheet is not passed on to the model, so the null from Create has no effect
            // here.
            return new SlotCommon.Slot49.NWaysLineModel(symbolBounds, colorMap, lineWidth);
        }
    }
}
