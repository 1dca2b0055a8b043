/*
 * Draws a nine-patch sprite. The node is built with a NinePatchRenderer and, at initialization,
 * loads the SpriteFrameSheet named by SpriteName through the content manager into that renderer.
 */
using System.Threading.Tasks;

using Evtero.Components;
using Evtero.Content;
using Evtero.Models;
using Evtero.Renderers;
using Evtero.Sprite;

namespace Evtero.Scene.V3
{
    public class NinePatchNode : SpriteRendererNode
    {
        public readonly IContentManager ContentManager;

        public string SpriteName;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        /// <summary>
        /// The cast holds while SpriteRenderer is still the NinePatchRenderer passed to the base
        /// constructor.
        /// </summary>
        public NinePatchRenderer NinePatchRenderer => (NinePatchRenderer)SpriteRenderer;

        public static readonly PropertyMap PropertyMap =
            RegisterProperties(new PropertyMap());

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<NinePatchNode, string>("SpriteName",
                (o, v) => o.SpriteName = v,
                o => o.SpriteName);
            return SpriteRendererNode.RegisterProperties(map);
        }

        public NinePatchNode(Game game, IContentManager manager) : base(game, new NinePatchRenderer())
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // A null or empty SpriteName skips the load and leaves the current frame sheet
            // untouched.
            if (string.IsNullOrEmpty(SpriteName) == false)
            {
                SpriteRenderer.SpriteFrameSheet = ContentManager.Load<SpriteFrameSheet>(SpriteName);
            }
        }
        protected override async Task OnInitializeAsync()
        {
            // The async path loads the sheet before awaiting base initialization; the synchronous
            // one loads it after.
            if (string.IsNullOrEmpty(SpriteName) == false)
            {
                SpriteRenderer.SpriteFrameSheet = await ContentManager.LoadAsync<SpriteFrameSheet>(SpriteName);
            }
            await base.OnInitializeAsync();
        }
    }
}
