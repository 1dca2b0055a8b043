using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Scene.V3;
using Evtero.Sprite;

namespace Slots.Common.Models
{
    /// <summary>
    /// A node showing an image from the web: set Url and the image is downloaded through the loader
    /// and shown once it arrives, or hand a loaded sheet in through SpriteFrameSheetReference. Its
    /// render states apply to the image.
    /// </summary>
    public class WebImageNode : RenderStatesNode
    {
        private readonly WebImageLoader _loader;
        private readonly bool _useCache;
        private readonly SpriteReferenceNode _sprite;
        private CancellationTokenSource _loading;
        private string _url;

        /// <param name="useCache">Whether the loader may answer from its cache of images already downloaded.</param>
        public WebImageNode(Game game, WebImageLoader loader, bool useCache)
            : base(game)
        {
            _loader = loader;
            _useCache = useCache;
            _sprite = new SpriteReferenceNode(game);
            AddChild(_sprite);
        }

        public SpriteFrameSheet SpriteFrameSheetReference
        {
            get => _sprite.SpriteFrameSheetReference;
            set => _sprite.SpriteFrameSheetReference = value;
        }

        /// <summary>
        /// The image's address; setting it starts the download (an earlier one still running is
        /// dropped) and the image shows once it arrives.
        /// </summary>
        public string Url
        {
            get => _url;
            set
            {
                _url = value;
                _loading?.Cancel();
                _loading = new CancellationTokenSource();
                _ = LoadAsync(value, _loading.Token);
            }
        }

        private async Task LoadAsync(string url, CancellationToken token)
        {
            SpriteFrameSheet sheet = await _loader.LoadAsSpriteFrameSheet(url, _useCache, token);
            if (sheet == null || token.IsCancellationRequested || IsDisposed)
            {
                return;
            }
            Game.Platform.GameThreadEnvironment.MarshalAsync(() =>
            {
                if (!token.IsCancellationRequested && !IsDisposed)
                {
                    SpriteFrameSheetReference = sheet;
                }
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _loading?.Cancel();
            }
            base.Dispose(disposing);
        }
    }
}
