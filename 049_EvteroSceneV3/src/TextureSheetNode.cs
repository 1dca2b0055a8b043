/*
 * Draws one frame of a texture sheet. Initialization loads the named sheet and keeps its frame
 * array. Every Draw then copies the texture and source rectangle of the frame at index Frame into
 * the inherited texture renderer before the base draw. Because of this, changing Frame between
 * draws switches images without reloading.
 */
using System;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Renderers;
using Evtero.Textures;

namespace Evtero.Scene.V3
{
    public class TextureSheetNode : TextureRendererNode
    {
        public static readonly PropertyMap PropertyMap =
            RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;

        /// <summary>
        /// Stays null when no sheet name is set or the loaded sheet is null. Draw then leaves the
        /// renderer's texture and source frame untouched.
        /// </summary>
        private TextureFrame[] _frames;

        public string TextureSheetName;
        public int Frame;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<TextureSheetNode, string>(
                "TextureSheetName",
                (o, v) => o.TextureSheetName = v,
                o => o.TextureSheetName,
                default);

            map.Register<TextureSheetNode, int>(
                "Frame",
                (o, v) => o.Frame = v,
                o => o.Frame,
                default);

            return TextureRendererNode.RegisterProperties(map);
        }

        public TextureSheetNode(Game game, IContentManager manager) : base(game)
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            if (!String.IsNullOrEmpty(TextureSheetName))
            {
                var sheet = ContentManager.Load<TextureSheet>(TextureSheetName);

                // A null sheet is ignored, so _frames keeps any earlier value.
                if (sheet != null)
                {
                    _frames = sheet.FrameArray;
                }
            }
        }

        protected override async Task OnInitializeAsync()
        {
            if (!String.IsNullOrEmpty(TextureSheetName))
            {
                var sheet = await ContentManager.LoadAsync<TextureSheet>(TextureSheetName);

                if (sheet != null)
                {
                    _frames = sheet.FrameArray;
                }
            }

            await base.OnInitializeAsync();
        }

        public override void Draw(RenderContext renderContext)
        {
            // Writing these on every draw overrides any SourceFrame set through the property map.
            // Frame is not range-checked here, so a value outside the array throws
            // IndexOutOfRangeException; for example, Frame 3 on a 3-frame sheet.
            if (_frames != null)
            {
                TextureRenderer.Texture = _frames[Frame].Texture;
                TextureRenderer.SourceFrame = _frames[Frame].SourceRectangle;
            }

            base.Draw(renderContext);
        }
    }
}
