/*
 * Splits skinned-mesh drawing in two: an abstract node that keeps the bone models and snapshots
 * their world transforms, and a generic node that owns a renderer typed by its position and UV
 * interpolators. The snapshot is taken at the start of Draw rather than in Update, so it reflects
 * the bones at draw time. The generic Draw calls the base first and then draws the mesh with the
 * snapshot and the node's world colour. The six interpolator settings are published as named
 * properties.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;

namespace Evtero.Scene.V3
{
    public abstract class AbstractSkinnedMeshRendererNode : AbstractNode
    {
        private TransformModel[] _boneModels;
        /// <summary>
        /// Filled in by Draw, and read by derived classes only after base.Draw has run.
        /// </summary>
        protected TransformOrigin2D[] BoneTransforms;
        public readonly AbstractMeshRenderer Renderer;
        
        protected AbstractSkinnedMeshRendererNode(Game game, AbstractMeshRenderer renderer) : base(game)
        {
            // Starts as a shared empty array, so a Draw before BoneModels is set copies nothing
            // and passes an empty bone set.
            BoneTransforms = Evtero.Utils.EmptyArray<TransformOrigin2D>.Instance;
            Renderer = renderer;
        }

        public TransformModel[] BoneModels
        {
            get => _boneModels;
            set
            {
                _boneModels = value;
                // The array is resized to match the new bones and stays in step with them for
                // Draw's loop; value must not be null.
                BoneTransforms = new TransformOrigin2D[value.Length];
            }
        }

        public override void Draw(RenderContext renderContext)
        {
            for (var i = 0; i < BoneTransforms.Length; i++)
            {
                // Read by ref readonly, so the source transform is not copied twice on its way
                // into the array.
                ref readonly var model = ref _boneModels[i].WorldTransform;
                BoneTransforms[i] = model;
            }
        }
    }

    public class SkinnedMeshRendererNode<TPosInterpolator, TUvInterpolator> : AbstractSkinnedMeshRendererNode
        where TPosInterpolator : struct, ISkinnedVertexInterpolator
        where TUvInterpolator : struct, ISkinnedVertexInterpolator
    {
        /// <summary>
        /// C# gives each closed generic type its own static field, so each interpolator pairing
        /// builds and keeps its own map.
        /// </summary>
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        public readonly SkinnedMeshRenderer<TPosInterpolator, TUvInterpolator> SkinnedMeshRenderer;

        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            // All six entries forward to the typed renderer's interpolator and then chain to the
            // base node's properties.
            map.Register<SkinnedMeshRendererNode<TPosInterpolator, TUvInterpolator>, int>("StartPosition",
                    (o, v) => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.StartPosition = v,
                    o => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.StartPosition)
                .Register<SkinnedMeshRendererNode<TPosInterpolator, TUvInterpolator>, int>("EndPosition",
                    (o, v) => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.EndPosition = v,
                    o => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.EndPosition)
                .Register<SkinnedMeshRendererNode<TPosInterpolator, TUvInterpolator>, float>("AmountPosition",
                    (o, v) => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.AmountPosition = v,
                    o => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.AmountPosition)
                .Register<SkinnedMeshRendererNode<TPosInterpolator, TUvInterpolator>, int>("StartUv",
                    (o, v) => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.StartUv = v,
                    o => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.StartUv)
                .Register<SkinnedMeshRendererNode<TPosInterpolator, TUvInterpolator>, int>("EndUv",
                    (o, v) => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.EndUv = v,
                    o => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.EndUv)
                .Register<SkinnedMeshRendererNode<TPosInterpolator, TUvInterpolator>, float>("AmountUv",
                    (o, v) => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.AmountUv = v,
                    o => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.AmountUv);
            return AbstractNode.RegisterProperties(map);
        }

        /// <summary>
        /// The renderer is created in the base-constructor call and stored there as Renderer; the
        /// cast always succeeds, because it is the same object, and it keeps a typed reference for
        /// the interpolator.
        /// </summary>
        public SkinnedMeshRendererNode(Game game) : base(game, new SkinnedMeshRenderer<TPosInterpolator, TUvInterpolator>())
        {
            SkinnedMeshRenderer = (SkinnedMeshRenderer<TPosInterpolator, TUvInterpolator>) Renderer;
        }

        public override void Draw(RenderContext renderContext)
        {
            // Must come first, so BoneTransforms is refreshed before the mesh is drawn with it.
            base.Draw(renderContext);

            SkinnedMeshRenderer.Draw(BoneTransforms, TransformModel.WorldColor, renderContext.MeshBatch);
        }
    }
}
