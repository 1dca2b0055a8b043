/*
 * Scroll bar node whose sprite renderer takes its frame sheet from a content manager, loaded by
 * the name in SpriteName. Both initialization paths load the sheet and assign it to the renderer,
 * and they skip loading when the name is null or empty.
 */
using System;
using System.Threading.Tasks;
using Evtero.Content;
using Evtero.Renderers;
using Evtero.Utils;
using Evtero.Components;
using Evtero.Sprite;

namespace Evtero.Scene.V3.Widgets
{
    public class SpriteContentScrollBarNode : SpriteRendererScrollBarNode
    {
        /// <summary>
        /// Hides the inherited map so this type has its own. The static initializer registers
        /// SpriteName and then the base registrations, and GetPropertyMap returns this map even
        /// when called through a base reference.
        /// </summary>
        public new static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        public readonly IContentManager ContentManager = null;
        public string SpriteName = null;
        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }
        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<SpriteContentScrollBarNode, string>
                (
                    nameof(SpriteName),
                    (o, v) => o.SpriteName = v,
                    o => o.SpriteName
                );
            return AbstractScrollBarNode.RegisterProperties(map);
        }
        public SpriteContentScrollBarNode(Game game, AbstractBarStrategy strategy, Direction direction, AbstractSpriteRenderer spriteRenderer, IContentManager manager = null) : base(game, strategy, direction, spriteRenderer)
        {
            this.ContentManager = manager;
        }
        protected override void OnInitialize()
        {
            base.OnInitialize();
            if (!string.IsNullOrEmpty(SpriteName))
            {
                AbstractSpriteRenderer.SpriteFrameSheet = ContentManager.Load<SpriteFrameSheet>(SpriteName);
            }
        }
        protected async override Task OnInitializeAsync()
        {
            // Here the sheet is assigned before base initialization, while the synchronous path
            // assigns it after.
            if (!string.IsNullOrEmpty(SpriteName))
            {
                AbstractSpriteRenderer.SpriteFrameSheet = await ContentManager.LoadAsync<SpriteFrameSheet>(SpriteName);
            }
            await base.OnInitializeAsync();
        }
    }
}
