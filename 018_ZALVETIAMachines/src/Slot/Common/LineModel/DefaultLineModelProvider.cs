using Evtero.Components;
using Evtero.Polyline;
using Evtero.Scene.V2;
using ReelsEngine.Lines;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Common.LineModel
{
    /// <summary>
    /// Builds a slot's line model from its package: the win lines, the symbols' and the reels' bounds from the frame
    /// line sheet, drawn as wide as the scene's line-width node is high.
    /// </summary>
    public class DefaultLineModelProvider
    {
        private const int DEFAULT_LINE_WIDTH = 4;

        public virtual ILineModel Create(GameComponent scene, IResourceFactory resourceFactory, IResourceNameConvention resourceConvention)
        {
            int lineWidth = GetLineWidth(scene, resourceConvention.LinesWidthName);
            PolylineSheet frameLines = resourceFactory.Load<PolylineSheet>(resourceConvention.FrameLineFile);
            return CreateModel(frameLines, frameLines, frameLines, lineWidth);
        }

        protected virtual ILineModel CreateModel(PolylineSheet lines, PolylineSheet symbolBounds, PolylineSheet reelBounds, int lineWidth)
        {
            return new DefaultLineModel(lines, symbolBounds, reelBounds, lineWidth);
        }

        /// <summary>The height of the scene's node of that name; a default width where the scene has none.</summary>
        protected int GetLineWidth(GameComponent scene, string lineWidthName)
        {
            var node = scene?.FindById<GameComponent>(lineWidthName) as SceneObject;
            return node != null && node.BoundingRect.Height > 0 ? node.BoundingRect.Height : DEFAULT_LINE_WIDTH;
        }

        /// <summary>The line model a line config file describes; none where the slot has no such file.</summary>
        protected LineAllocator.Builders.LineModel CreateLineModelFromLineConfig(GameComponent scene, IResourceFactory resourceFactory,
            string lineConfigFile, int lineWidth)
        {
            if (string.IsNullOrEmpty(lineConfigFile))
                return null;
            var symbols = resourceFactory.Load<PolylineSheet>(lineConfigFile);
            return symbols == null ? null : new LineAllocator.Builders.LineModel(symbols);
        }
    }
}
