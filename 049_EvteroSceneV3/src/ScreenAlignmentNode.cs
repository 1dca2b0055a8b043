/*
 * Places its content at a point on the screen. The screen area comes from a ProjectionModel found
 * among the custom models, or else from the default projection. That area is shrunk by a padding,
 * and an alignment is applied on each axis. The point is then mapped back through the parent's
 * inverted world transform, so it is expressed in the parent's local units. The result lives in a
 * field and is returned by reference, so each call overwrites the previous one.
 */
using Evtero.Components;
using Evtero.Models;

namespace Evtero.Scene.V3
{
    public class ScreenAlignmentNode : AbstractAlignmentNode
    {
        /// <summary>
        /// Mutable and static, so a change affects every instance that does not set
        /// IgnoreDefaultPadding.
        /// </summary>
        public static Rectangle DefaultPadding = Rectangle.Empty;
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        
        private Vector2D _vector;
        private Vector2D _invVector;
        /// <summary>
        /// Used as margins: X is left, Y is top, Width is right and Height is bottom; it is added
        /// to DefaultPadding unless IgnoreDefaultPadding is set.
        /// </summary>
        public Rectangle Padding;
        public bool IgnoreDefaultPadding;

        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map
                .Register<ScreenAlignmentNode, Rectangle>("Padding",
                    (o, v) => o.Padding = v,
                    o => o.Padding)
                .Register<ScreenAlignmentNode, bool>("IgnoreDefaultPadding",
                    (o, v) => o.IgnoreDefaultPadding = v,
                    o => o.IgnoreDefaultPadding);
            return AbstractAlignmentNode.RegisterProperties(map);
        }

        public ScreenAlignmentNode(Game game, int capacity = 0) : base(game, capacity)
        {
            // Holds Infinity until the first GetPosition call fills it.
            _vector = Vector2D.Infinity;
        }

        /// <summary>
        /// The point of the screen (the projection an ancestor passes, else the default one) that
        /// the alignments name, inside the padding, in the parent's units. An axis with no
        /// alignment stays at the parent's 0.
        /// </summary>
        protected override ref readonly Vector2D GetPosition(TransformModel parentModel, AbstractModel[] customModels)
        {
            RectangleF planes = RenderSupport.DefaultProjectionState.Description.Planes;
            // The customModels slot indexed by ProjectionModel.IntType overrides the default
            // planes only when it holds a ProjectionModel; a null array or any other object keeps
            // the default.
            if (customModels != null && customModels[ProjectionModel.IntType] is ProjectionModel projectionModel)
                planes = projectionModel.Description.Planes;
            return ref AlignToScreen(planes, parentModel);
        }

        private ref readonly Vector2D AlignToScreen(RectangleF planes, TransformModel parentModel)
        {
            // Example: DefaultPadding (10,10,10,10) plus Padding (5,0,5,0) gives margins
            // (15,10,15,10); with IgnoreDefaultPadding set it would be (5,0,5,0).
            Rectangle padding = IgnoreDefaultPadding ? Padding : new Rectangle(DefaultPadding.X + Padding.X, DefaultPadding.Y + Padding.Y,
                DefaultPadding.Width + Padding.Width, DefaultPadding.Height + Padding.Height);
            // The span passed on starts after the left margin and loses both margins from its
            // length; for planes X=0, Width=800 and margins 15 and 15, that is a start of 15 and a
            // length of 770.
            _vector.X = AlignOffset((int)HAlignment, planes.X + padding.X, planes.Width - padding.X - padding.Width);
            _vector.Y = AlignOffset((int)VAlignment, planes.Y + padding.Y, planes.Height - padding.Y - padding.Height);
            // Inverting the parent's world transform turns the screen-space point into the
            // parent's local space, so the node lands on that screen point whatever the parent's
            // transform is.
            TransformOrigin2D.InvertTransformVector(in parentModel.WorldTransform, in _vector, out _invVector);
            // Zeroed after the inversion, so an unaligned axis sits at the parent's local 0 and
            // not at a transformed screen value.
            if (HAlignment == Renderers.HAlignment.None)
                _invVector.X = 0f;
            if (VAlignment == Renderers.VAlignment.None)
                _invVector.Y = 0f;
            // Returns a reference to a field, so callers must copy the value before the next call
            // changes it.
            return ref _invVector;
        }
    }
}
