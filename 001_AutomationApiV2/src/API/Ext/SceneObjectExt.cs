/*
 * Extension methods answer visibility, touchability and geometry questions about a scene object.
 * They walk its Parent chain and transform local rectangles into world space. Size lookup goes to
 * SizeResolverUtils, which tries an ordered list of resolvers and returns the first non-empty
 * rectangle. GetCornerPoints uses that size, or descends into the children when no size is found.
 * IsTouchable and IsVisible combine the object's own flags with the ancestor walks, and the DTO
 * converter, the container classes and the attribute provider rely on them.
 */
using System.Collections.Generic;
using System.Linq;
using AutomationApi.API.Ext;
using AutomationApi.Navigator.Container;
using Evtero;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;

using System;

namespace AutomationApi.V2.API.Ext
{
    static class SceneObjectExt
    {
        /// <summary>
        /// Returns true at the first ancestor whose BlockEvents is set. The object's own flag is
        /// not checked here, because the loop starts by looking at scene.Parent and stops once the
        /// root is reached.
        /// </summary>
        public static bool AreEventsBlockedByParents(this SceneObject scene)
        {
            for (var parent = scene; parent.Parent != null; parent = parent.Parent)
            {
                var eventListener = parent.Parent;

                if (eventListener != null && eventListener.BlockEvents)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the same ancestor walk as above. It returns false at the first ancestor whose
        /// IsTouchable is false, and true when the root is reached without one, including when
        /// scene has no parent.
        /// </summary>
        public static bool AreParentsTouchable(this SceneObject scene)
        {
            for (var parent = scene; parent.Parent != null; parent = parent.Parent)
            {
                var @object = parent.Parent;

                if (@object != null && !@object.IsTouchable)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks ancestors only; the object's own Visible flag is combined in IsVisible.
        /// </summary>
        public static bool AreParentsVisible(this SceneObject scene)
        {
            for (var parent = scene; parent.Parent != null; parent = parent.Parent)
            {
                if (!parent.Parent.Visible)
                    return false;
            }

            return true;
        }

        public static Vector2D[] CalculateCornerPointsInWorld(this SceneObject scene, RectangleF rectangle)
        {
            var points = new Vector2D[4];

            var transform = scene.CalculateTransformModel();

            // Corners go (X,Y), (X+W,Y), (X+W,Y+H), (X,Y+H). For example, rect (10,20,30,40) gives
            // local corners (10,20), (40,20), (40,60), (10,60), and each is then passed through
            // the world transform.
            points[0] = transform.TransformVector(new Vector2D(rectangle.X, rectangle.Y));
            points[1] = transform.TransformVector(new Vector2D(rectangle.X + rectangle.Width, rectangle.Y));
            points[2] = transform.TransformVector(new Vector2D(rectangle.X + rectangle.Width, rectangle.Y + rectangle.Height));
            points[3] = transform.TransformVector(new Vector2D(rectangle.X, rectangle.Y + rectangle.Height));

            return points;
        }

        /// <summary>
        /// The rectangle is derived from all four transformed corners, not from a transformed
        /// origin and size.
        /// </summary>
        public static RectangleF GetBoundingRectInWorld(this SceneObject scene, RectangleF rectangle)
        {
            return scene.CalculateCornerPointsInWorld(rectangle).GetRectangleFromPoints();
        }

        public static Vector2D[] GetCornerPoints(this SceneObject scene)
        {
            var rectangle = SizeResolverUtils.GetSizeResolver(scene);

            // No resolver produced a size, so the object's extent becomes the corner points of all
            // its children, gathered recursively and flattened. A childless object with no size
            // yields an empty array.
            if (rectangle.IsEmpty())
                return scene.Children.SelectMany(GetCornerPoints).ToArray();

            return scene.CalculateCornerPointsInWorld(Rectangle.ToRectangleF(rectangle));
        }

        public static bool IsTouchable(this SceneObject scene)
        {

            // Requires, in this order: the object's own IsTouchable property, a non-empty
            // TouchableArea, no event blocking on the object or any ancestor, and visibility of
            // the object and all ancestors. The && chain stops at the first false, so the ancestor
            // walks run only when the cheaper checks pass.
            return scene.IsTouchable && !scene.TouchableArea.IsEmpty() && !(scene.BlockEvents || scene.AreEventsBlockedByParents()) && scene.IsVisible() ;
        }

        public static bool IsVisible(this SceneObject scene)
        {
            return scene.Visible && scene.AreParentsVisible();
        }
    }

    class SizeResolverUtils
    {
        /// <summary>
        /// Tries each resolver in list order and returns the first non-empty rectangle, or
        /// Rectangle.Empty if every one fails. Order matters: a sprite object with an empty
        /// BoundingRect and an empty TouchableArea falls through to its current frame size.
        /// </summary>
        public static Rectangle GetSizeResolver(SceneObject scene)
        {
            var count = SizeResolversV2.Count;

            for (var i = 0; i < count; i++)
            {
                var resolved = SizeResolversV2[i].Resolve(scene);

                if (!resolved.IsEmpty())
                    return resolved;
            }

            return Rectangle.Empty;
        }

        public interface ISizeResolver
        {
            Rectangle Resolve(Evtero.Components.GameComponent gameComponent);
        }

        /// <summary>
        /// GetSizeResolver reads this list in order: the generic BoundingRect and TouchableArea
        /// come first, then the per-type content sizes, all placed at origin (0,0). An entry given
        /// an object of the wrong type returns Rectangle.Empty and is skipped. The sprite entry
        /// clamps a negative Frame to 0, so Frame -1 reads FrameArray[0]. The text and video
        /// entries truncate their float sizes to int.
        /// </summary>
        public static readonly List<ISizeResolver> SizeResolversV2 = new List<ISizeResolver>
        {
            new SizeResolver<SceneObject>(s => s.BoundingRect),
            new SizeResolver<SceneObject>(s => s.TouchableArea),

            new SizeResolver<AbstractTextRendererSceneObject, Evtero.Renderers.ITextRenderer>(s => s.TextRenderer, property => new Rectangle(0, 0, (int) property.TextBounds.Width, (int) property.TextBounds.Height)),
            new SizeResolver<SpriteRendererSceneObject, Evtero.Renderers.AbstractSpriteRenderer>(s => s.SpriteRenderer, property
                => property.SpriteFrameSheet != null ? new Rectangle(0, 0, property.SpriteFrameSheet.FrameArray[Math.Max(0, property.Frame)].Width, property.SpriteFrameSheet.FrameArray[Math.Max(0, property.Frame)].Height) : Rectangle.Empty),
            new SizeResolver<VideoFrameSceneObject, Evtero.Video.VideoDescription>(s => s.VideoDescription, property => new Rectangle(0, 0, (int) property.FrameWidth, (int) property.FrameHeight)),
            new SizeResolver<TextureRendererSceneObject, Evtero.Renderers.TextureRenderer>(s => s.TextureRenderer, property =>
            {
                var size = property.SourceDimension;

                // A zero SourceDimension falls back to the texture's own width and height when a
                // texture is set. With no texture, the zero size is kept.
                if (Size.IsValueZero(in size) && property.Texture != null)
                {
                    size.Width = property.Texture.Width;
                    size.Height = property.Texture.Height;
                }

                return new Rectangle(size);
            }),
        };

        /// <summary>
        /// Matches by type alone. Anything that is not a TGameComponent resolves to
        /// Rectangle.Empty; otherwise the delegate reads the rectangle directly.
        /// </summary>
        private sealed class SizeResolver<TGameComponent> : ISizeResolver where TGameComponent : Evtero.Components.GameComponent
        {
            private readonly Func<TGameComponent, Rectangle> _resolver;

            public SizeResolver(Func<TGameComponent, Rectangle> resolver)
            {
                _resolver = resolver;
            }

            public Rectangle Resolve(Evtero.Components.GameComponent gameComponent)
            {
                var typedGameComponent = gameComponent as TGameComponent;

                if (typedGameComponent == null)
                    return Rectangle.Empty;

                return _resolver(typedGameComponent);
            }
        }

        /// <summary>
        /// Works in two steps: it first picks a property object from a TNode, then measures that
        /// property. A wrong node type or a null property both give Rectangle.Empty, so the
        /// measuring delegate never receives null.
        /// </summary>
        private sealed class SizeResolver<TNode, TProperty> : ISizeResolver where TNode : Evtero.Components.GameComponent where TProperty : class
        {
            private readonly Func<TNode, TProperty> _nodePropertyResolver;
            private readonly Func<TProperty, Rectangle> _resolver;

            public SizeResolver(Func<TNode, TProperty> nodePropertyResolver, Func<TProperty, Rectangle> resolver)
            {
                _nodePropertyResolver = nodePropertyResolver;
                _resolver = resolver;
            }

            public Rectangle Resolve(Evtero.Components.GameComponent gameComponent)
            {
                var property = default(TProperty);
                var node = gameComponent as TNode;

                if (node != null)
                    property = _nodePropertyResolver(node);

                if (property == null)
                    return Rectangle.Empty;

                return _resolver(property);
            }
        }
    }
}
