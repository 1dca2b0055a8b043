/*
 * Loads one named texture through the content manager and assigns it to the edge-mask effect
 * during initialization. TextureName is set through the property map beforehand. The synchronous
 * path initializes the base and then sets the texture. The async path sets the texture first and
 * then awaits the base initialization.
 */
using System;
using System.Threading.Tasks;

using Evtero.Content;
using Evtero.Graphics;
using Evtero.Graphics.Effects;

using Evtero.Components;

namespace Evtero.Scene.V3
{
    public class EdgeMaskTextureNode : EdgeMaskNode
    {
        public readonly IContentManager ContentManager;

        public string TextureName;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<EdgeMaskTextureNode, string>(nameof(TextureName),
                (o, v) => { o.TextureName = v; },
                o => o.TextureName);

            return EdgeMaskNode.RegisterProperties(map);
        }

        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public EdgeMaskTextureNode(Game game, IContentManager manager, int capacity = 0) :
            base(game, capacity)
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // A null or empty name skips loading, so the effect's texture is left unchanged.
            if (!string.IsNullOrEmpty(TextureName))
            {
                Effect.SetTexture(ContentManager.Load<Texture2D>(TextureName));
            }
        }

        protected override async Task OnInitializeAsync()
        {
            if (!string.IsNullOrEmpty(TextureName))
            {
                // The texture is loaded and assigned before the base initialization runs, the
                // reverse of the synchronous order.
                Effect.SetTexture(
                    await ContentManager.LoadAsync<Texture2D>(TextureName));
            }

            await base.OnInitializeAsync();
        }
    }
}
