/*
 * Uses one frame of a named TextureSheet as the mask texture. Initialization loads the sheet and
 * keeps its FrameArray. Each Draw then copies the texture of the frame selected by Frame into the
 * MaskModel before the base node draws. TextureSheetName and Frame are exposed through this
 * class's PropertyMap, which chains to the MaskModelNode entries.
 */
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Textures;
using Str = System.String;

namespace Evtero.Scene.V3
{
    public class MaskTextureSheetNode : MaskModelNode
    {
        public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;

        /// <summary>
        /// Holds the loaded sheet's frames. It stays null when no name is set or the load returns
        /// null, and Draw then leaves MaskTexture as it was.
        /// </summary>
        private TextureFrame[] _frames;

        public string TextureSheetName;
        public int Frame;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected new static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<MaskTextureSheetNode, string>(
                nameof(TextureSheetName),
                (o, v) => o.TextureSheetName = v,
                o => o.TextureSheetName, 
                (Str)null
            );
            // Frame defaults to 0, the first frame of the sheet.
            map.Register<MaskTextureSheetNode, int>(
                nameof(Frame),
                (o, v) => o.Frame = v,
                o => o.Frame,
                0
            );
            return MaskModelNode.RegisterProperties(map);
        }

        public MaskTextureSheetNode(Game game, IContentManager manager, int capacity = 0) 
            : base(game, capacity)
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Sync path: the base initializes first, then the sheet is loaded. The async override
            // loads first and awaits the base afterwards.
            if (!Str.IsNullOrEmpty(TextureSheetName))
            {
                TextureSheet textureSheet = ContentManager.Load<TextureSheet>(TextureSheetName);
                if (textureSheet != null)
                {
                    _frames = textureSheet.FrameArray;
                }
            }
        }

        protected override async Task OnInitializeAsync()
        {
            if (!Str.IsNullOrEmpty(TextureSheetName))
            {
                TextureSheet textureSheet = await ContentManager.LoadAsync<TextureSheet>(TextureSheetName);
                if (textureSheet != null)
                {
                    _frames = textureSheet.FrameArray;
                }
            }
            await base.OnInitializeAsync();
        }

        /// <summary>
        /// The mask texture is chosen at draw time, so changing Frame takes effect on the next draw
        /// without reinitializing.
        /// </summary>
        public override void Draw(RenderContext renderContext)
        {
            if (_frames != null)
            {
                // Frame is used directly as an index, so it must be between 0 and
                // FrameArray.Length - 1. With 8 frames, for example, the valid values are 0 to 7.
                MaskModel.MaskTexture = _frames[Frame].Texture;
            }
            base.Draw(renderContext);
        }
    }
}
