/*
 * Fixes the generic skinned-mesh object to the position and UV interpolators. On initialization it
 * loads the mesh named by MeshName through the supplied content manager into the renderer's
 * interpolator.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;

namespace Evtero.Scene.V2
{
    public class SkinnerSceneObject : SkinnedMeshRendererSceneObject<SkinnedPositionInterpolator, SkinnedUvInterpolator>
    {
	    public readonly IContentManager ContentManager;

	    public string MeshName;

		public override Evtero.Components.PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		protected static Evtero.Components.PropertyMap RegisterProperties(Evtero.Components.PropertyMap map)
		{
			map.Register<SkinnerSceneObject, string>("MeshName",
				(o, v) => o.MeshName = v,
				o => o.MeshName);

			// Chains through the generic parent's registration so the interpolator properties are
			// included.
			return SkinnedMeshRendererSceneObject<SkinnedPositionInterpolator, SkinnedUvInterpolator>.RegisterProperties(map);
		}


		public static readonly PropertyMap PropertyMap =
			RegisterProperties(new PropertyMap());

        public SkinnerSceneObject(Game game, IContentManager manager) : base(game)
        {
	        ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // With a null or empty MeshName nothing is loaded and the interpolator keeps whatever
            // mesh it already had.
            if (!string.IsNullOrEmpty(MeshName))
            {
                SkinnedMeshRenderer.SkinnedMeshInterpolator.SkinnedMesh = ContentManager.Load<SkinnedMesh>(MeshName);
            }

        }
    }
}
