/*
 * Skinned-mesh scene object that loads a textured skinned mesh by name. OnInitialize loads
 * MeshName through the content manager. It gives the skinned mesh to the renderer's skinned-mesh
 * interpolator and the texture to the renderer.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;

namespace Evtero.Scene.V2
{
    public class TexturedSkinnerSceneObject : SkinnedMeshRendererSceneObject<SkinnedPositionInterpolator, SkinnedUvInterpolator>
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;
        public string MeshName;

        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<TexturedSkinnerSceneObject, string>("MeshName",
                (o, v) => o.MeshName = v,
                o => o.MeshName);

            // Chains to the skinned base's registration with the same interpolator type arguments,
            // so MeshName sits alongside the inherited properties in this class's map.
            return SkinnedMeshRendererSceneObject<SkinnedPositionInterpolator, SkinnedUvInterpolator>.RegisterProperties(map);
        }

        public TexturedSkinnerSceneObject(Game game, IContentManager manager)
            : base(game)
        {
            this.ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // A null or empty name skips loading, so the renderer's skinned mesh and texture stay
            // as they were.
            if(!string.IsNullOrEmpty(this.MeshName))
            {
                var data = this.ContentManager.Load<TexturedSkinnedMesh>(this.MeshName);

                this.SkinnedMeshRenderer.SkinnedMeshInterpolator.SkinnedMesh = data.SkinnedMesh;
                this.SkinnedMeshRenderer.Texture = data.Texture;
            }
        }
    }
}
