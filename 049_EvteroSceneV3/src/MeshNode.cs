/*
 * Defines a scene node that loads a named MeshFrames asset and gives it to the mesh interpolator
 * of its mesh renderer. The non-generic class fixes the type arguments to ushort indices,
 * VertexPosition2DTexture vertices, the position and UV interpolators and PosTextureMeshRenderer.
 * The generic class adds the MeshName property, and its load runs during sync or async
 * initialization.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Renderers;
using Evtero.Scene.V2;

namespace Evtero.Scene.V3
{
    /// <summary>
    /// Exposes only the constructor with these fixed types; all behavior comes from the generic
    /// class.
    /// </summary>
    public class MeshNode : MeshNode<ushort, VertexPosition2DTexture, PosInterpolator, UvInterpolator, PosTextureMeshRenderer>
    {
        public MeshNode(Game game, IContentManager manager)
            : base(game, manager)
        {
        }
    }

    public class MeshNode<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer> : MeshRendererNode<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>
        where TIndex : unmanaged
        where TVertex : unmanaged
        where TPosInterpolator : struct, IVertexInterpolator<TVertex>
        where TUvInterpolator : struct, IVertexInterpolator<TVertex>
        where TRenderer : struct, IMeshRenderer<TIndex, TVertex>
    {
        public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;
        public string MeshName;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        /// <summary>
        /// Registers MeshName and then chains directly to BaseMeshRendererNode's registration with
        /// the same type arguments.
        /// </summary>
        protected new static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<MeshNode<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>, string>(
                nameof(MeshName),
                (o, v) => o.MeshName = v,
                o => o.MeshName,
                (string)null
            );
            return BaseMeshRendererNode<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>.RegisterProperties(map);
        }

        public MeshNode(Game game, IContentManager manager) 
            : base(game) 
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // A null or empty MeshName leaves the interpolator's Mesh unchanged. The sync path
            // initializes the base first, while the async path loads first and awaits the base
            // afterwards.
            if (!string.IsNullOrEmpty(MeshName))
            {
                MeshRenderer.MeshInterpolator.Mesh = ContentManager.Load<MeshFrames<TIndex, TVertex>>(MeshName);
            }
        }

        protected override async System.Threading.Tasks.Task OnInitializeAsync()
        {
            if (!string.IsNullOrEmpty(MeshName))
            {
                MeshRenderer.MeshInterpolator.Mesh = await ContentManager.LoadAsync<MeshFrames<TIndex, TVertex>>(MeshName);
            }
            await base.OnInitializeAsync();
        }
    }
}
