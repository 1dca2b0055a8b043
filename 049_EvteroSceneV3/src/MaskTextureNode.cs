/*
 * Loads a Texture2D by name from the content manager and assigns it as the mask texture of the
 * inherited MaskModel. TextureName is exposed through this class's PropertyMap, and the map also
 * chains to the MaskModelNode entries. The texture is assigned during initialization, either
 * synchronously or asynchronously, and cleared on deinitialization.
 */
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Str = System.String;

namespace Evtero.Scene.V3
{
    public class MaskTextureNode : MaskModelNode
    {
        public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;
        public string TextureName;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected new static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<MaskTextureNode, string>(
                nameof(TextureName),
                (o, v) => o.TextureName = v,
                o => o.TextureName,
                (Str)null
            );
            return MaskModelNode.RegisterProperties(map);
        }

        public MaskTextureNode(Game game, IContentManager manager, int capacity = 0) 
            : base(game, capacity)
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // A null or empty TextureName skips loading, and MaskTexture keeps its current value.
            // Here the base initializes before the texture is loaded.
            if (!Str.IsNullOrEmpty(TextureName))
            {
                MaskModel.MaskTexture = ContentManager.Load<Texture2D>(TextureName);
            }
        }

        protected override async Task OnInitializeAsync()
        {
            // In the async path the texture is loaded before the base initialization task runs.
            if (!Str.IsNullOrEmpty(TextureName))
            {
                MaskModel.MaskTexture = await ContentManager.LoadAsync<Texture2D>(TextureName);
            }
            await base.OnInitializeAsync();
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();
            // Only the reference is cleared after base deinitialization; the texture is not
            // disposed here.
            MaskModel.MaskTexture = null;
        }
    }
}
