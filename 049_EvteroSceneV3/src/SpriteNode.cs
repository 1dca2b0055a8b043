/*
 * Renders a sprite sheet loaded by SpriteName through a concrete SpriteRenderer. It adds
 * StretchMode and StretchDirection to the inherited sprite properties, storing both as ints cast
 * to their enums with a default of 0. The sheet is loaded during initialization only when the name
 * is non-empty. The synchronous path runs the base first, while the asynchronous path loads before
 * awaiting the base.
 */
using System;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Renderers;
using Evtero.Sprite;

namespace Evtero.Scene.V3
{
    public class SpriteNode : SpriteRendererNode
    {
        public new static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;

        public string SpriteName;

        public SpriteNode(Game game, IContentManager contentManager)
            : base(game, new SpriteRenderer())
        {
            ContentManager = contentManager;
        }

        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<SpriteNode, string> (nameof(SpriteName), (o, v) => o.SpriteName = v, o => o.SpriteName, null);
            // Stretch settings are reached through NormalSpriteRenderer because the base field is
            // typed as AbstractSpriteRenderer.
            map.Register<SpriteNode, int>(nameof(StretchMode), (o, v) => o.NormalSpriteRenderer.StretchMode = (StretchMode)v, o => (int)o.NormalSpriteRenderer.StretchMode, 0);
            map.Register<SpriteNode, int>(nameof(StretchDirection), (o, v) => o.NormalSpriteRenderer.StretchDirection = (StretchDirection)v, o => (int)o.NormalSpriteRenderer.StretchDirection, 0);

            return SpriteRendererNode.RegisterProperties(map);
        }

        public SpriteRenderer NormalSpriteRenderer
        {
            // This direct cast would throw for any other renderer type, but the constructor always
            // supplies a SpriteRenderer.
            get => (SpriteRenderer)SpriteRenderer;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            if (string.IsNullOrEmpty(SpriteName) == false)
                SpriteRenderer.SpriteFrameSheet = ContentManager.Load<SpriteFrameSheet>(SpriteName);
        }

        protected override async Task OnInitializeAsync()
        {
            if (string.IsNullOrEmpty(SpriteName) == false)
                SpriteRenderer.SpriteFrameSheet = await ContentManager.LoadAsync<SpriteFrameSheet>(SpriteName);

            await base.OnInitializeAsync();
        }
    }
}
