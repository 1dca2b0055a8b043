using Evtero.Components;
using Evtero.Models;

namespace Evtero.Scene.V3
{
    /// <summary>
    /// Aligns content to the screen, with Padding applied unless IgnoreDefaultPadding is set.
    /// </summary>
    public class ScreenAlignmentNode : AbstractAlignmentNode
    {
        /// <summary>
        /// Static and mutable: changing it affects every instance that does not ignore the default.
        /// </summary>
        public static Rectangle DefaultPadding = Rectangle.Empty;
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        
        private Vector2D _vector;
        private Vector2D _invVector;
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
            // Starts at infinity, so the first comparison against a real value always differs.
            _vector = Vector2D.Infinity;
        }
    }
}
