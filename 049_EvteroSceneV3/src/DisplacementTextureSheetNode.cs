/*
 * Picks one frame of a named texture sheet as the displacement effect's texture on each draw.
 * TextureSheetName and Frame are set through the property map before initialization.
 * Initialization loads the sheet through the content manager and caches its frame array. Draw
 * indexes that array with Frame, then defers to the base draw.
 */
using System;
using System.Threading.Tasks;

using Evtero.Content;
using Evtero.Graphics;
using Evtero.Textures;

using Evtero.Components;

namespace Evtero.Scene.V3
{
    public class DisplacementTextureSheetNode :DisplacementNode
    {
        public readonly IContentManager ContentManager;
        
        /// <summary>
        /// Stays null when no name is set or the load returns null; Draw then leaves the effect's
        /// texture untouched.
        /// </summary>
        TextureFrame[] _frames;

        public string TextureSheetName;
        public int Frame;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<DisplacementTextureSheetNode, string>(nameof(TextureSheetName),
                (o, v) => { o.TextureSheetName = v; },
                o => o.TextureSheetName);

            // Frame defaults to 0, the first frame of the sheet.
            map.Register<DisplacementTextureSheetNode, int>(nameof(Frame),
                (o, v) => { o.Frame = v; },
                o => o.Frame,
                0);

            return DisplacementNode.RegisterProperties(map);
        }

        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());


        public DisplacementTextureSheetNode(Game game, IContentManager manager, int capacity = 0) :
            base(game, capacity)
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            // The synchronous path initializes the base first and loads afterwards, while the
            // async path loads before awaiting the base.
            base.OnInitialize();

            if (!string.IsNullOrEmpty(TextureSheetName))
            {
                var sheet = ContentManager.Load<TextureSheet>(TextureSheetName);
                if (sheet != null)
                    _frames = sheet.FrameArray;
            }
        }

        protected override async Task OnInitializeAsync()
        {
            if (!string.IsNullOrEmpty(TextureSheetName))
            {
                var sheet = await ContentManager.LoadAsync<TextureSheet>(TextureSheetName);
                if (sheet != null)
                    _frames = sheet.FrameArray;
            }

            await base.OnInitializeAsync();
        }

        public override void Draw(RenderContext renderContext)
        {
            if (_frames != null)
            {
                // Frame must lie in 0..Length-1 of the cached array. For example, a 4-frame sheet
                // accepts 0 to 3; any other value makes the array access throw on every draw.
                Effect.SetTexture(_frames[Frame].Texture);
            }
            
            base.Draw(renderContext);
        }
    }
}
