/*
 * Loads a named 2D texture through the injected content manager and gives it to the inherited
 * texture renderer, so the node draws that image. Both initialization paths skip loading when the
 * name is null or empty, which leaves the renderer's current texture in place. Deinitialization
 * clears the texture.
 */
using System;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Renderers;

namespace Evtero.Scene.V3
{
    public class TextureNode : TextureRendererNode
    {
        public static readonly PropertyMap PropertyMap =
            RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;

        public string TextureName;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        /// <summary>
        /// Adds the TextureName entry, then chains to the parent registration, so the map holds
        /// this node's property and every ancestor's properties.
        /// </summary>
        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<TextureNode, string>(
                "TextureName",
                (o, v) => o.TextureName = v,
                o => o.TextureName,
                default);

            return TextureRendererNode.RegisterProperties(map);
        }

        public TextureNode(Game game, IContentManager manager) : base(game)
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            if (!String.IsNullOrEmpty(TextureName))
            {
                var texture = ContentManager.Load<Texture2D>(TextureName);

                TextureRenderer.Texture = texture;
            }
        }

        protected override async Task OnInitializeAsync()
        {
            if (!String.IsNullOrEmpty(TextureName))
            {
                var texture = await ContentManager.LoadAsync<Texture2D>(TextureName);

                TextureRenderer.Texture = texture;
            }

            // Unlike the synchronous path, the texture is assigned before base initialization
            // runs, not after it.
            await base.OnInitializeAsync();
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();

            TextureRenderer.Texture = null;
        }
    }
}
