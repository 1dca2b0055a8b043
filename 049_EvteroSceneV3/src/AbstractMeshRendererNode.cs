/*
 * Scene nodes that wrap a mesh renderer. The abstract base holds the renderer as a read-only
 * field. The generic subclass also keeps it under its full generic type and publishes six
 * interpolator properties through a static property map: start, end and amount, once for positions
 * and once for UVs. Each getter and setter reaches the renderer's MeshInterpolator on every
 * access. The map is built once per closed generic type, because a generic class gets separate
 * static fields for each set of type arguments, and it also takes in the base node's
 * registrations.
 */
using Evtero.Graphics;
using Evtero.Renderers;
using Evtero.Components;

namespace Evtero.Scene.V3
{
    /// <summary>
    /// Non-generic base, so code can reach a mesh node's renderer without knowing the five type
    /// arguments.
    /// </summary>
    public abstract class AbstractMeshRendererNode : AbstractNode
    {
        public readonly AbstractMeshRenderer Renderer;

        /// <summary>
        /// Renderer is readonly, so the renderer given here stays fixed for the node's lifetime.
        /// </summary>
        protected AbstractMeshRendererNode(Game game, AbstractMeshRenderer renderer) : base(game) => Renderer = renderer;
    }

    public class BaseMeshRendererNode<TIndex, TVertex, 
        TPosInterpolator, TUvInterpolator, TRenderer> : AbstractMeshRendererNode
        where TIndex : unmanaged
        where TVertex : unmanaged
        where TPosInterpolator : struct, IVertexInterpolator<TVertex>
        where TUvInterpolator : struct,IVertexInterpolator<TVertex>
        where TRenderer : struct
    {
        #region PropertyMap
        /// <summary>
        /// Built by the static initializer before first use of this closed type; GetPropertyMap
        /// returns this same instance for every node of the type.
        /// </summary>
        public static readonly PropertyMap PropertyMap
            = RegisterProperties(
                new PropertyMap()
                );

        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected new static PropertyMap RegisterProperties(PropertyMap map)
        {
            // Every accessor casts MeshInterpolator to BaseMeshInterpolator, so an interpolator of
            // any other type makes the read or write throw InvalidCastException.
            map.Register<BaseMeshRendererNode<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>, int>("StartPosition",
                (o, v) => ((BaseMeshInterpolator)o.MeshRenderer.MeshInterpolator).StartPosition = v,
                o => ((BaseMeshInterpolator)o.MeshRenderer.MeshInterpolator).StartPosition);

            map.Register<BaseMeshRendererNode<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>, int>("EndPosition",
                (o, v) => ((BaseMeshInterpolator)o.MeshRenderer.MeshInterpolator).EndPosition = v,
                o => ((BaseMeshInterpolator)o.MeshRenderer.MeshInterpolator).EndPosition);

            map.Register<BaseMeshRendererNode<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>, float>("AmountPosition",
                (o, v) => ((BaseMeshInterpolator)o.MeshRenderer.MeshInterpolator).AmountPosition = v,
                o => ((BaseMeshInterpolator)o.MeshRenderer.MeshInterpolator).AmountPosition);

            map.Register<BaseMeshRendererNode<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>, int>("StartUv",
                (o, v) => ((BaseMeshInterpolator)o.MeshRenderer.MeshInterpolator).StartUv = v,
                o => ((BaseMeshInterpolator)o.MeshRenderer.MeshInterpolator).StartUv);

            map.Register<BaseMeshRendererNode<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>, int>("EndUv",
                (o, v) => ((BaseMeshInterpolator)o.MeshRenderer.MeshInterpolator).EndUv = v,
                o => ((BaseMeshInterpolator)o.MeshRenderer.MeshInterpolator).EndUv);

            map.Register<BaseMeshRendererNode<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>, float>("AmountUv",
                (o, v) => ((BaseMeshInterpolator)o.MeshRenderer.MeshInterpolator).AmountUv = v,
                o => ((BaseMeshInterpolator)o.MeshRenderer.MeshInterpolator).AmountUv);

            // The base node's properties go into the same map after these six, so the returned map
            // holds both sets.
            return AbstractNode.RegisterProperties(map);
        }
        #endregion

        /// <summary>
        /// Same object that is passed to the base constructor as Renderer, kept here with its full
        /// generic type for the property accessors above.
        /// </summary>
        public readonly BaseMeshInterpolatorRenderer<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer> MeshRenderer;
        protected BaseMeshRendererNode(Game game, BaseMeshInterpolatorRenderer<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer> meshRenderer)
            : base(game, meshRenderer)
        {
            MeshRenderer = meshRenderer;
        }
    }
}
