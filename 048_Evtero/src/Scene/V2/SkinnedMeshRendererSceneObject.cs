/*
 * Skinned-mesh scene object that creates its own SkinnedMeshRenderer, parameterised by struct
 * interpolator types for positions and UVs. It draws that renderer with the bone transforms its
 * base copies on each update. The property map exposes the interpolator's start, end and amount
 * for both positions and UVs. Each get and set goes straight to the renderer's
 * SkinnedMeshInterpolator. Each closed generic type builds its own static PropertyMap.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;

namespace Evtero.Scene.V2
{
    public class SkinnedMeshRendererSceneObject<TPosInterpolator, TUvInterpolator> : AbstractSkinnedMeshRendererSceneObject
        where TPosInterpolator : struct, ISkinnedVertexInterpolator
        where TUvInterpolator : struct, ISkinnedVertexInterpolator
    {
	    public readonly SkinnedMeshRenderer<TPosInterpolator, TUvInterpolator> SkinnedMeshRenderer;

		public override Evtero.Components.PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		protected static Evtero.Components.PropertyMap RegisterProperties(Evtero.Components.PropertyMap map)
		{
			// Nothing is cached on this object; every access reaches into the renderer's
			// interpolator.
			map.Register<SkinnedMeshRendererSceneObject<TPosInterpolator, TUvInterpolator>, int>("StartPosition",
				(o, v) => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.StartPosition = v,
				o => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.StartPosition);
			map.Register<SkinnedMeshRendererSceneObject<TPosInterpolator, TUvInterpolator>, int>("EndPosition",
				(o, v) => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.EndPosition = v,
				o => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.EndPosition);
			map.Register<SkinnedMeshRendererSceneObject<TPosInterpolator, TUvInterpolator>, float>("AmountPosition",
				(o, v) => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.AmountPosition = v,
				o => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.AmountPosition);

			map.Register<SkinnedMeshRendererSceneObject<TPosInterpolator, TUvInterpolator>, int>("StartUv",
				(o, v) => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.StartUv = v,
				o => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.StartUv);
			map.Register<SkinnedMeshRendererSceneObject<TPosInterpolator, TUvInterpolator>, int>("EndUv",
				(o, v) => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.EndUv = v,
				o => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.EndUv);
			map.Register<SkinnedMeshRendererSceneObject<TPosInterpolator, TUvInterpolator>, float>("AmountUv",
				(o, v) => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.AmountUv = v,
				o => o.SkinnedMeshRenderer.SkinnedMeshInterpolator.AmountUv);

			// Chains to SceneObject directly, since the abstract skinned base registers no
			// properties of its own.
			return SceneObject.RegisterProperties(map);
		}


		public static readonly PropertyMap PropertyMap =
			RegisterProperties(new PropertyMap());

        public SkinnedMeshRendererSceneObject(Game game) : base(game, new SkinnedMeshRenderer<TPosInterpolator, TUvInterpolator>())
        {
	        // The base stores the renderer under its abstract type; this cast recovers the
	        // concrete instance passed to the base constructor above, so it always succeeds.
	        SkinnedMeshRenderer = (SkinnedMeshRenderer<TPosInterpolator, TUvInterpolator>) Renderer;
		}

        protected override void DrawSelf(RenderContext renderContext)
        {
			// Uses the bone transforms copied during the last Update and this object's world
			// color, drawing into the context's mesh batch.
			SkinnedMeshRenderer.Draw(BoneTransforms, TransformModel.WorldColor,
				renderContext.MeshBatch);
        }
    }
}
