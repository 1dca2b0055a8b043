/*
 * Skinned-mesh scene node that loads a TexturedSkinnedMesh by name. It hands the asset's skinned
 * mesh to the renderer's interpolator and its texture to the renderer. The caller supplies the
 * position and UV interpolator types as structs. Both initialization paths skip loading for a null
 * or empty name; the synchronous path loads after base initialization, and the async path loads
 * before it.
 */
using System;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Renderers;

namespace Evtero.Scene.V3
{
    public class TexturedSkinnerNode<TPosInterpolator, TUvInterpolator> : SkinnedMeshRendererNode<TPosInterpolator, TUvInterpolator>
        where TPosInterpolator : struct, ISkinnedVertexInterpolator
        where TUvInterpolator : struct, ISkinnedVertexInterpolator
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
            map.Register<TexturedSkinnerNode<TPosInterpolator, TUvInterpolator>, string>(
                "MeshName",
                (o, v) => o.MeshName = v,
                o => o.MeshName,
                default);

            // The inherited entries come from the SkinnedMeshRendererNode registration closed over
            // SkinnedPositionInterpolator and SkinnedUvInterpolator, whatever TPosInterpolator and
            // TUvInterpolator this type is given.
            return SkinnedMeshRendererNode<SkinnedPositionInterpolator, SkinnedUvInterpolator>.RegisterProperties(map);
        }

        public TexturedSkinnerNode(Game game, IContentManager manager) : base(game)
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            if (!String.IsNullOrEmpty(MeshName))
            {
                var mesh = ContentManager.Load<TexturedSkinnedMesh>(MeshName);

                SkinnedMeshRenderer.SkinnedMeshInterpolator.SkinnedMesh = mesh.SkinnedMesh;
                SkinnedMeshRenderer.Texture = mesh.Texture;
            }
        }

        protected override async Task OnInitializeAsync()
        {
            if (!String.IsNullOrEmpty(MeshName))
            {
                // The skinned mesh and the texture come from the one loaded asset, and both are
                // set before base async initialization runs.
                var mesh = await ContentManager.LoadAsync<TexturedSkinnedMesh>(MeshName);

                SkinnedMeshRenderer.SkinnedMeshInterpolator.SkinnedMesh = mesh.SkinnedMesh;
                SkinnedMeshRenderer.Texture = mesh.Texture;
            }

            await base.OnInitializeAsync();
        }
    }
}
