/*
 * Scene object for interpolating mesh renderers that exposes the renderer's mesh interpolator
 * settings as named properties. The property map is a static field of a generic class, so each
 * closed combination of type arguments builds its own map. The renderer is passed to the base
 * class and also kept here under its full generic type, so the property lambdas can reach
 * MeshInterpolator directly.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Renderers;

namespace Evtero.Scene.V2
{
    public class BaseMeshRendererSceneObject<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>
        : AbstractMeshRendererSceneObject
        where TIndex : unmanaged
        where TVertex : unmanaged
        where TPosInterpolator : struct, IVertexInterpolator<TVertex>
        where TUvInterpolator : struct, IVertexInterpolator<TVertex>
        where TRenderer : struct
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        /// <summary>
        /// This is the same object as the base Renderer, typed so that no cast is needed.
        /// </summary>
        public readonly BaseMeshInterpolatorRenderer
            <TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>
            MeshRenderer;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            // Position and UV interpolation each have integer start and end settings and a float
            // amount, all with a zero fallback.
            map.Register<BaseMeshRendererSceneObject<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>,
                int>(
                "StartPosition",
                (o, v) => o.MeshRenderer.MeshInterpolator.StartPosition = v,
                o => o.MeshRenderer.MeshInterpolator.StartPosition,
                0);

            map.Register<BaseMeshRendererSceneObject<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>,
                int>(
                "EndPosition",
                (o, v) => o.MeshRenderer.MeshInterpolator.EndPosition = v,
                o => o.MeshRenderer.MeshInterpolator.EndPosition,
                0);

            map.Register<BaseMeshRendererSceneObject<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>,
                float>(
                "AmountPosition",
                (o, v) => o.MeshRenderer.MeshInterpolator.AmountPosition = v,
                o => o.MeshRenderer.MeshInterpolator.AmountPosition,
                0f);

            map.Register<BaseMeshRendererSceneObject<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>,
                int>(
                "StartUv",
                (o, v) => o.MeshRenderer.MeshInterpolator.StartUv = v,
                o => o.MeshRenderer.MeshInterpolator.StartUv,
                0);

            map.Register<BaseMeshRendererSceneObject<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>,
                int>(
                "EndUv",
                (o, v) => o.MeshRenderer.MeshInterpolator.EndUv = v,
                o => o.MeshRenderer.MeshInterpolator.EndUv,
                0);

            map.Register<BaseMeshRendererSceneObject<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>,
                float>(
                "AmountUv",
                (o, v) => o.MeshRenderer.MeshInterpolator.AmountUv = v,
                o => o.MeshRenderer.MeshInterpolator.AmountUv,
                0f);

            // Chains straight to SceneObject, because AbstractMeshRendererSceneObject registers no
            // properties of its own.
            return SceneObject.RegisterProperties(map);
        }

        /// <summary>
        /// Protected, so only derived types choose the concrete renderer; Renderer and MeshRenderer
        /// both end up referring to this argument.
        /// </summary>
        protected BaseMeshRendererSceneObject(Game game,
            BaseMeshInterpolatorRenderer<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer> meshRenderer)
            : base(game, meshRenderer)
        {
            MeshRenderer = meshRenderer;
        }
    }
}
