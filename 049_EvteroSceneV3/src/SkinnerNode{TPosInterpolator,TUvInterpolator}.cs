/*
 * Adds a named skinned-mesh asset to the generic skinned-mesh node and loads it through a content
 * manager during initialization. Both initialization paths load the mesh. The synchronous path
 * loads after the base initialization, and the asynchronous path loads first and then awaits the
 * base. MeshName must be set before initialization, because it is read only there. A null or empty
 * name skips loading and leaves the interpolator's mesh as it was.
 */
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;

namespace Evtero.Scene.V3
{
    public class SkinnerNode<TPosInterpolator, TUvInterpolator> : SkinnedMeshRendererNode<TPosInterpolator, TUvInterpolator>
        where TPosInterpolator : struct, ISkinnedVertexInterpolator
        where TUvInterpolator : struct, ISkinnedVertexInterpolator
    {
        /// <summary>
        /// One map per closed generic type; it holds MeshName followed by everything from the
        /// parent node's registration.
        /// </summary>
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        
        public readonly IContentManager ContentManager;
        public string MeshName;

        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<SkinnerNode<TPosInterpolator, TUvInterpolator>, string>("MeshName",
                    (o, v) => o.MeshName = v,
                    o => o.MeshName);
            return SkinnedMeshRendererNode<TPosInterpolator, TUvInterpolator>.RegisterProperties(map);
        }
        
        public SkinnerNode(Game game, IContentManager manager) : base(game)
        {
            ContentManager = manager;
        }
        
        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Null or empty names are skipped, so a skinner with no mesh name initialises without
            // touching the content manager.
            if (!string.IsNullOrEmpty(MeshName))
            {
                SkinnedMeshRenderer.SkinnedMeshInterpolator.SkinnedMesh = ContentManager.Load<SkinnedMesh>(MeshName);
            }
        }

        protected override async Task OnInitializeAsync()
        {
            if (!string.IsNullOrEmpty(MeshName))
            {
                var meshInterpolator = SkinnedMeshRenderer.SkinnedMeshInterpolator;
                // The mesh is assigned once loading finishes, and only then does base
                // initialization run, so the rest of setup sees the loaded mesh.
                var mesh = await ContentManager.LoadAsync<SkinnedMesh>(MeshName);
                meshInterpolator.SkinnedMesh = mesh;
            }
            await base.OnInitializeAsync();
        }
    }
}
