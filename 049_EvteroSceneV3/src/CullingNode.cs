/*
 * Draws only the visible children whose world-space bounds overlap a settable world cull
 * rectangle. That rectangle is exposed to the property system through this class's map. Draw walks
 * the sorted visible children in their stored order.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;

// ReSharper disable CheckNamespace

namespace Evtero.Scene.V3
{
    /// <summary />
    public class CullingNode : ContainerNode
    {
        /// <summary />
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        #region Properties

        /// <summary />
        public Rectangle WorldCullRect;

        #endregion

        #region Overrides

        /// <summary />
        public override PropertyMap GetPropertyMap() { return PropertyMap; }

        /// <summary />
        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            // The setter and getter are static lambdas, and the default value is the struct
            // default.
            map.Register("WorldCullRect",
                static (CullingNode o, Rectangle r) => o.WorldCullRect = r,
                static (CullingNode o) => o.WorldCullRect,
                default);

            // This node's own entry is added before the base properties are registered into the
            // same map.
            return AbstractNode.RegisterProperties(map);
        }

        #endregion

        /// <summary />
        public CullingNode(Game game, int capacity = 0)
            : base(game, capacity)
        {
        }

        /// <summary />
        public override void Draw(RenderContext renderContext)
        {
            // cull
            var children = SortedChildren.VisibleComponents;
            int len = children.Count;

            if (len > 0)
            {
                var span = children.Collection;
                // The rectangle is converted once per draw rather than once per child.
                RectangleF worldCullRect = Rectangle.ToRectangleF(WorldCullRect);
                for (int i = 0; i < len; i++)
                {
                    var child = span[i];
                    // Bounds come from the child's local BoundingRect, placed by its world
                    // position, origin and transform.
                    RectangleF worldBoundingRect = RectangleF.BoundingRectangle(
                        child.TransformModel.WorldTransform.Position,
                        child.TransformModel.WorldTransform.Origin,
                        child.BoundingRect,
                        child.TransformModel.WorldTransform.Transform);

                    // A child outside the rectangle is skipped entirely, so its own Draw never
                    // runs.
                    if (RectangleF.Intersects(worldCullRect, worldBoundingRect))
                        child.Draw(renderContext);
                }
            }
        }
    }
}
