/*
 * Generic scene node that loads a textured mesh asset by name. It gives the asset's mesh to the
 * renderer's interpolator and the asset's texture to the renderer itself. The asset is requested
 * as TexturedMeshFrames with the node's TIndex and TVertex, so the stored data must match those
 * types. The synchronous path runs base initialization first and then loads; the async path loads
 * first and awaits the base last.
 */
using System;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Renderers;

namespace Evtero.Scene.V3
{
    public class TexturedMeshNode<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer> : MeshRendererNode<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>
        where TIndex : unmanaged
        where TVertex : unmanaged
        where TPosInterpolator : struct, IVertexInterpolator<TVertex>
        where TUvInterpolator : struct, IVertexInterpolator<TVertex>
        where TRenderer : struct, IMeshRenderer<TIndex, TVertex>
    {
        public static readonly PropertyMap PropertyMap =
            RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;

        public string MeshName;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        /// <summary>
        /// Registers MeshName against this closed generic type, then appends the
        /// BaseMeshRendererNode registrations for the same type arguments.
        /// </summary>
        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<TexturedMeshNode<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>, string>(
                "MeshName",
                (o, v) => o.MeshName = v,
                o => o.MeshName,
                default);

            return BaseMeshRendererNode<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>.RegisterProperties(map);
        }

        public TexturedMeshNode(Game game, IContentManager manager) : base(game)
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // A null or empty name skips loading, which leaves the renderer's mesh and texture as
            // they were.
            if (!String.IsNullOrEmpty(MeshName))
            {
                var mesh = ContentManager.Load<TexturedMeshFrames<TIndex, TVertex>>(MeshName);

                MeshRenderer.MeshInterpolator.Mesh = mesh.Mesh;
                MeshRenderer.Texture = mesh.Texture;
            }
        }

        protected override async Task OnInitializeAsync()
        {
            if (!String.IsNullOrEmpty(MeshName))
            {
                // The awaited load and both assignments finish before base async initialization
                // starts.
                var mesh = await ContentManager.LoadAsync<TexturedMeshFrames<TIndex, TVertex>>(MeshName);

                MeshRenderer.MeshInterpolator.Mesh = mesh.Mesh;
                MeshRenderer.Texture = mesh.Texture;
            }

            await base.OnInitializeAsync();
        }
    }
}
