/*
 * Quad-mesh scene object that loads its textured mesh by name. On initialisation the content
 * manager loads MeshName as textured mesh frames. The mesh then goes to the quad renderer's
 * interpolator and the texture goes to the renderer.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Renderers;

namespace Evtero.Scene.V2
{
    public class TexturedQuadMeshSceneObject : QuadMeshRendererSceneObject
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;
        public string MeshName;

        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<TexturedQuadMeshSceneObject, string>("MeshName",
                (o, v) => o.MeshName = v,
                o => o.MeshName);

            // Chains to the generic base's registration with the quad renderer as the last type
            // argument, so the inherited mesh properties are added after MeshName.
            return BaseMeshRendererSceneObject<ushort, VertexPosition2DTexture, PosInterpolator, UvInterpolator, PosTextureQuadMeshRenderer>.RegisterProperties(map);
        }

        public TexturedQuadMeshSceneObject(Game game, IContentManager manager)
            : base(game)
        {
            this.ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // A null or empty MeshName loads nothing and leaves the renderer's mesh and texture as
            // they were.
            if(!string.IsNullOrEmpty(this.MeshName))
            {
                var data = this.ContentManager.Load<TexturedMeshFrames<ushort, VertexPosition2DTexture>>(this.MeshName);

                this.MeshRenderer.MeshInterpolator.Mesh = data.Mesh;
                this.MeshRenderer.Texture = data.Texture;
            }
        }
    }
}
