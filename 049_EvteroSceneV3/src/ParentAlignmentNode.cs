/*
 * Places a point inside the parent's bounding rectangle according to the horizontal and vertical
 * alignments, and hands it back by reference.
 */
namespace Evtero.Scene.V3
{
    public class ParentAlignmentNode : AbstractAlignmentNode
    {
        /// <summary>
        /// Returned by reference from GetPosition, so each call overwrites the value that earlier
        /// callers still hold.
        /// </summary>
        Vector2D _vector;

        public ParentAlignmentNode(Game game, int capacity = 0) : base(game, capacity) { }

        /// <summary>
        /// The point of the parent's rectangle that the alignments name.
        /// </summary>
        protected override ref readonly Vector2D GetPosition(Models.TransformModel parentModel, Models.AbstractModel[] customModels)
        {
            // Without a parent, an empty rectangle is aligned instead.
            Rectangle bounds = _parent != null ? _parent.BoundingRect : Rectangle.Empty;
            _vector.X = AlignOffset((int)HAlignment, bounds.X, bounds.Width);
            _vector.Y = AlignOffset((int)VAlignment, bounds.Y, bounds.Height);
            return ref _vector;
        }


    }
}
