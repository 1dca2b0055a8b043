using Evtero.Ext;
using Evtero.Models;

namespace Evtero.Scene.V3.Layout
{
    /// <summary>
    /// Keeps a bounds layout element's sides that its flags name (width, height) at the screen's projection size;
    /// its other side stays its content's own. It works while it stands in a scene that is updated.
    /// </summary>
    public class ScalableLayoutNode : ContainerNode
    {
        private readonly BoundsLayoutElementNode _element;

        public ScalableLayoutNode(BoundsLayoutElementNode element) : base(element.Game)
        {
            _element = element;
            Fit();
        }

        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            Fit();
            base.Update(time, transformModel, customModels);
        }

        private void Fit()
        {
            var projection = Game.GetCurrentProjection();
            var layoutElement = _element.LayoutElement;
            var real = layoutElement.Node != null ? layoutElement.Node.BoundingRect.Size() : layoutElement.PrefferedSize;
            var size = new Size(
                _element.LayoutElementFlags.HasFlag(LayoutElementFlags.Width) ? (int)projection.Width : real.Width,
                _element.LayoutElementFlags.HasFlag(LayoutElementFlags.Height) ? (int)projection.Height : real.Height);
            if (layoutElement.PrefferedFromReal || !Size.Equals(layoutElement.PrefferedSize, size))
            {
                layoutElement.PrefferedFromReal = false;
                layoutElement.PrefferedSize = size;
            }
        }
    }
}
