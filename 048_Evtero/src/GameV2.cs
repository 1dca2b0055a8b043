using Evtero.Content;
using Evtero.Media;
using Evtero.Platform;
using Evtero.Renderers;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.V2;

namespace Evtero
{
    /// <summary>
    /// Creates a game instance using the specified Scene V2 format. Suitable for 2D games that emulate layers.
    /// </summary>
    public class GameV2 : DefaultGame
    {
        /// <summary>
        /// Initializes a new <see cref="GameV2"/> instance and its resources.
        /// </summary>
        /// <param name="platform">The platform</param>
        public GameV2(IPlatform platform, int seed)
            : base(platform, seed)
        {
            // Registered in the constructor so scene resources can be resolved before any content
            // is loaded; the readers and package reader below rely on the same timing.
            MediaProviders.AddProvider(typeof(ISceneV2ResourceProvider), new SceneV2ResourceProvider());

            // These readers go on the shared default manager, so every content manager in the
            // process sees them, not only this game's.
            ContentTypeReaderManager.DefaultManager.AddReader(new SceneObjectReader());
            ContentTypeReaderManager.DefaultManager.AddReader(new SceneResourceReader());
            ContentTypeReaderManager.DefaultManager.AddReader(new ActionsResourceReader());
            ContentTypeReaderManager.DefaultManager.AddReader(new StateMachineResourceReader());

            // Lets packages containing Scene V2 data be read alongside the content readers above.
            PackageTypeReaderManager.DefaultManager.AddReader(new PackageSceneV2Reader());
        }

        /// <summary>
        /// Initializes a new <see cref="GameV2"/> instance and its resources.
        /// </summary>
        /// <param name="platform">The platform</param>
        public GameV2(IPlatform platform)
            : this(platform, System.Environment.TickCount)
        {
        }
    }
}
