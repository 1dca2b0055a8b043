/*
 * Base class for scene objects drawn by a sprite renderer that is supplied through the
 * constructor. A static PropertyMap, built once for the class, exposes the renderer's frame and
 * alignment as named properties. Each draw copies the object's bounding size into the renderer,
 * then passes it the world transform, the world color and the context's quad batch.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;
using Evtero.Sprite;

namespace Evtero.Scene.V2
{
    public class SpriteRendererSceneObject : SceneObject
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly AbstractSpriteRenderer SpriteRenderer;

        public override PropertyMap GetPropertyMap() => PropertyMap;

        /// <summary>
        /// Adds this class's entries to the given map, then chains to SceneObject's registration,
        /// so a subclass that calls this gets the whole inherited set.
        /// </summary>
        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<SpriteRendererSceneObject, int>("Frame",
                (o, v) => o.SpriteRenderer.Frame = v,
                o => o.SpriteRenderer.Frame);

            map.Register<SpriteRendererSceneObject, HAlignment>("HAlignment",
                (o, v) => o.SpriteRenderer.HorizontalAlignment = v,
                o => o.SpriteRenderer.HorizontalAlignment);
            map.Register<SpriteRendererSceneObject, VAlignment>("VAlignment",
                (o, v) => o.SpriteRenderer.VerticalAlignment = v,
                o => o.SpriteRenderer.VerticalAlignment);
            // These are int forms of the two alignment properties. The casts do no range check, so
            // any int is stored as an enum value.
            map.Register<SpriteRendererSceneObject, int>("HAlignment2",
                (o, v) => o.SpriteRenderer.HorizontalAlignment = (HAlignment) v,
                o => (int) o.SpriteRenderer.HorizontalAlignment);
            map.Register<SpriteRendererSceneObject, int>("VAlignment2",
                (o, v) => o.SpriteRenderer.VerticalAlignment = (VAlignment) v,
                o => (int) o.SpriteRenderer.VerticalAlignment);

            return SceneObject.RegisterProperties(map);
        }

        public SpriteRendererSceneObject(Game game, AbstractSpriteRenderer spriteRenderer)
            : base(game)
        {
            this.SpriteRenderer = spriteRenderer;
        }

        protected override void DrawSelf(RenderContext renderContext)
        {
            // Copied on every draw so the renderer's size follows changes to BoundingRect.
            Rectangle.ToSize(ref this.BoundingRect, out this.SpriteRenderer.Size);

            this.SpriteRenderer.Draw(this.TransformModel.WorldTransform.Position,
                this.TransformModel.WorldTransform.Origin,
                this.TransformModel.WorldTransform.Transform,
                this.TransformModel.WorldColor,
                renderContext.QuadBatch);
        }
    }
}
