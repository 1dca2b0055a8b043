/*
 * Quad-mesh counterpart of the textured mesh node, fixed to ushort indices and 2D position-texture
 * vertices. It loads a TexturedMeshFrames asset by name, then feeds the asset's mesh to the
 * renderer's interpolator and its texture to the renderer.
 */
using System;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Renderers;

namespace Evtero.Scene.V3
{
    public class TexturedQuadMeshNode : QuadMeshRendererNode
    {
        public static readonly PropertyMap PropertyMap =
            RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;

        public string MeshName;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<TexturedQuadMeshNode, string>(
                "MeshName",
                (o, v) => o.MeshName = v,
                o => o.MeshName,
                default);

            // Chains to the BaseMeshRendererNode registration closed over the quad types, so the
            // map also carries the mesh renderer properties.
            return BaseMeshRendererNode<ushort, VertexPosition2DTexture, PosInterpolator, UvInterpolator, PosTextureQuadMeshRenderer>.RegisterProperties(map);
        }

        public TexturedQuadMeshNode(Game game, IContentManager manager) : base(game)
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            if (!String.IsNullOrEmpty(MeshName))
            {
                var mesh = ContentManager.Load<TexturedMeshFrames<ushort, VertexPosition2DTexture>>(MeshName);

                MeshRenderer.MeshInterpolator.Mesh = mesh.Mesh;
                MeshRenderer.Texture = mesh.Texture;
            }
        }

        protected override async Task OnInitializeAsync()
        {
            if (!String.IsNullOrEmpty(MeshName))
            {
                // Loading and assignment happen before base async initialization. The synchronous
                // path does them after base.OnInitialize.
                var mesh = await ContentManager.LoadAsync<TexturedMeshFrames<ushort, VertexPosition2DTexture>>(MeshName);

                MeshRenderer.MeshInterpolator.Mesh = mesh.Mesh;
                MeshRenderer.Texture = mesh.Texture;
            }

            await base.OnInitializeAsync();
        }
    }
}
