using System.Collections.Generic;
using Evtero;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Shared.Slot.Watermarks
{
    /// <summary>
    /// A layer in the watermarks' holder: a watermark's node (its item's state) is put in it at the point it is
    /// given, and taken out as the watermark goes.
    /// </summary>
    public class WatermarkRenderNode<T>
    {
        private readonly IWatermarkStateProvider<T> _stateProvider;
        private readonly Dictionary<Point, AbstractNode> _nodes = new Dictionary<Point, AbstractNode>();

        public WatermarkRenderNode(Game game, ContainerNode holder, IWatermarkStateProvider<T> stateProvider)
        {
            _stateProvider = stateProvider;
            Layer = new ContainerNode(game) { Id = "watermarks" };
            holder?.AddChild(Layer);
        }

        public ContainerNode Layer { get; }

        public void Show(Point position, T item, Vector2D at)
        {
            Hide(position);
            var node = _stateProvider.GetWatermarkState(item);
            if (node == null)
            {
                return;
            }

            (node.Parent as ContainerNode)?.RemoveChild(node);
            node.TransformModel.Position = at;
            Layer.AddChild(node);
            _nodes[position] = node;
        }

        public void Hide(Point position)
        {
            if (_nodes.Remove(position, out var node) && node.Parent == Layer)
            {
                Layer.RemoveChild(node);
            }
        }
    }
}
