/*
 * Adds a mask texture to the mask node. TextureName, settable through the property map, is loaded
 * as a Texture2D through the content manager at initialization, and the texture reference is
 * dropped on deinitialization.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using System.Threading.Tasks;

namespace Evtero.Scene.V3
{
    public class MultiMaskTextureNode : MultiMaskModelNode
    {
        public readonly IContentManager ContentManager;

        public string TextureName;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        public static readonly PropertyMap PropertyMap =
            RegisterProperties(new PropertyMap());

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<MultiMaskTextureNode, string>("TextureName",
                (o, v) => o.TextureName = v,
                o => o.TextureName);
            // Chains to the mask node's registration so the map also carries every mask property.
            return MultiMaskModelNode.RegisterProperties(map);
        }

        public MultiMaskTextureNode(Game game, IContentManager manager, int capacity = 0)
            : base(game, capacity)
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // A null or empty name skips loading and leaves MaskTexture as it was.
            if (string.IsNullOrEmpty(TextureName) == false)
            {
                MaskModel.MaskTexture = ContentManager.Load<Texture2D>(TextureName);
            }
        }
        protected override async Task OnInitializeAsync()
        {
            // Here the texture is loaded before base initialization runs, whereas the synchronous
            // path loads it afterwards.
            if (string.IsNullOrEmpty(TextureName) == false)
            {
                MaskModel.MaskTexture = await ContentManager.LoadAsync<Texture2D>(TextureName);
            }
            await base.OnInitializeAsync();
        }
        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();
            MaskModel.MaskTexture = null;
        }
    }
}
