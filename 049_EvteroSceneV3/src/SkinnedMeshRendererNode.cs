/*
 * Draws a skinned mesh deformed by a set of bone models. Each frame, Update copies every bone
 * model's world transform into a matching array. Draw then hands that array, together with this
 * node's world colour, to the mesh batch. Six properties forward the interpolator's position and
 * UV start, end and amount values. BoneModels must be assigned before the first Update, because
 * the transform array does not exist until then.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;

namespace Evtero.Scene.V3
{
    public class SkinnedMeshRendererNode : AbstractNode
    {

        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        private TransformModel[] _boneModels;
        private TransformOrigin2D[] _boneTransforms;

        public readonly SkinnedMeshRenderer SkinnedMeshRenderer;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            // Each property reads and writes the renderer's interpolator directly, so the node
            // stores none of these values itself.
            map.Register<SkinnedMeshRendererNode, int>("StartPosition", ((o, v) => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.StartPosition = v), (o => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.StartPosition), 0);
            map.Register<SkinnedMeshRendererNode, int>("EndPosition", ((o, v) => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.EndPosition = v), (o => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.EndPosition), 0);
            map.Register<SkinnedMeshRendererNode, float>("AmountPosition", ((o, v) => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.AmountPosition = v), (o => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.AmountPosition), 0f);
            map.Register<SkinnedMeshRendererNode, int>("StartUv", ((o, v) => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.StartUv = v), (o => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.StartUv), 0);
            map.Register<SkinnedMeshRendererNode, int>("EndUv", ((o, v) => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.EndUv = v), (o => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.EndUv), 0);
            map.Register<SkinnedMeshRendererNode, float>("AmountUv", ((o, v) => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.AmountUv = v), (o => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.AmountUv), 0f);
            return AbstractNode.RegisterProperties(map);
        }

        public SkinnedMeshRendererNode(Game game)
            : base(game)
        {
            this.SkinnedMeshRenderer = new SkinnedMeshRenderer();
        }

        public TransformModel[] BoneModels
        {
            get
            {
                return _boneModels;
            }
            set
            {
                _boneModels = value;
                // The array is reallocated at the new length, and its contents are reset until the
                // next Update; value must not be null, because its Length is read.
                _boneTransforms = new TransformOrigin2D[value.Length];
            }
        }

        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            base.Update(time, transformModel, customModels);

            // The loop bound is the transform array's length, which matches the bone models only
            // while BoneModels is replaced through this setter.
            for (int i = 0; i < _boneTransforms.Length; i++)
            {
                // Update the bone transforms
                _boneTransforms[i] = _boneModels[i].WorldTransform;
            }
        }

        public override void Draw(RenderContext renderContext)
        {
            // Draws the snapshot taken by the last Update, so a bone that moved after that Update
            // shows its older transform.
            SkinnedMeshRenderer.Draw(
                _boneTransforms,
                this.TransformModel.WorldColor,
                renderContext.MeshBatch);
        }

    }
}
