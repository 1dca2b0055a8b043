/*
 * A node that loads a SpriteFrameSheet asynchronously. Its loader is built from the platform, the
 * game's image provider and the given factory, and is then handed to the base class, which owns
 * and disposes it.
 */
using Evtero.Components;
using Evtero.Sprite;
using Evtero.Scene.Components.AsyncLoader;

namespace Evtero.Scene.V3
{
    public class SpriteFrameSheetAsyncLoaderNode : BaseAsyncLoaderNode<SpriteFrameSheet>
    {
        public SpriteFrameSheetAsyncLoaderNode(Game game, IAsyncLoaderFactory asyncLoaderFactory) 
            : base(game, new SpriteFrameSheetAsyncLoader(game.Platform, game.MediaProviders.GetProvider<Media.IImageProvider>(), asyncLoaderFactory))
        {
            
        }
    }
}
