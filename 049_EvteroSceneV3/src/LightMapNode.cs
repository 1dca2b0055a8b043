/*
 * Extends the light map node so it can also load an occlusion texture by content name during
 * initialization, using the content manager passed to its constructor. Both the synchronous and
 * asynchronous paths assign the texture to the renderer before running the base initialization.
 */
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;

namespace Evtero.Scene.V3
{
    public class LightMapNode : LightMapRendererNode
    {
        public static new readonly PropertyMap PropertyMap;

        static LightMapNode()
        {
            PropertyMap = RegisterProperties(new PropertyMap());
        }

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            // The default is null, so unless a name is set, the texture loads below are
            // skipped.
            map.Register<LightMapNode, string>(nameof(OcclusionName), (o, v) => o.OcclusionName = v, o => o.OcclusionName, null);
            return LightMapRendererNode.RegisterProperties(map);
        }

        public readonly IContentManager ContentManager;

        public string OcclusionName;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        public LightMapNode(Game game, IContentManager contentManager) : base(game)
        {
            ContentManager = contentManager;
        }

        protected override void OnInitialize()
        {
            // Loaded before base.OnInitialize, so the texture is already in place when the base
            // initialization runs.
            if (OcclusionName != null)
                LightMapRenderer.OcclusionTexture = ContentManager.Load<Texture2D>(OcclusionName);
            base.OnInitialize();
        }

        protected override async Task OnInitializeAsync()
        {
            if (OcclusionName != null)
                LightMapRenderer.OcclusionTexture = await ContentManager.LoadAsync<Texture2D>(OcclusionName);
            await base.OnInitializeAsync();
        }
    }
}
