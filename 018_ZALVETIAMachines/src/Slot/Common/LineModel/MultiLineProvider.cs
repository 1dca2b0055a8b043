using System.Collections.Generic;
using Evtero.Components;
using Evtero.Polyline;
using Evtero.Scene.V3;
using ReelsEngine.Lines;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Common.LineModel
{
    /// <summary>
    /// The line models of a slot with several reel engines, one an engine, in the engines' order: each from the
    /// frame lines and the line width named for its index (the convention's names formatted with it).
    /// </summary>
    public class MultiLineProvider : DefaultLineModelProvider
    {
        private readonly int _enginesCount;

        public MultiLineProvider(int enginesCount)
        {
            _enginesCount = enginesCount;
        }

        public List<ILineModel> CreateMultiline(GameComponent scene, IResourceFactory resourceFactory, IResourceNameConvention resourceConvention)
        {
            var models = new List<ILineModel>(_enginesCount);
            for (var i = 0; i < _enginesCount; i++)
            {
                models.Add(scene is ContainerNode node
                    ? CreateLineModel(i, node, resourceFactory, resourceConvention)
                    : CreateEngineLineModel(i, scene, resourceFactory, resourceConvention));
            }

            return models;
        }

        protected virtual ILineModel CreateLineModel(int engineIndex, ContainerNode scene, IResourceFactory resourceFactory, IResourceNameConvention resourceConvention)
        {
            return CreateEngineLineModel(engineIndex, scene, resourceFactory, resourceConvention);
        }

        private ILineModel CreateEngineLineModel(int engineIndex, GameComponent scene, IResourceFactory resourceFactory, IResourceNameConvention resourceConvention)
        {
            var lineWidth = GetLineWidth(scene, string.Format(resourceConvention.LinesWidthName, engineIndex));
            var frameLines = resourceFactory.Load<PolylineSheet>(string.Format(resourceConvention.FrameLineFile, engineIndex));
            return CreateModel(frameLines, frameLines, frameLines, lineWidth);
        }
    }
}
