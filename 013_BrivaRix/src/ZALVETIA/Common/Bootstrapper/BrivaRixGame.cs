using Evtero;
using Evtero.Platform;
using Slots.Common;
using ZALVETIA.Common.Utils;

namespace ZALVETIA.Common.Bootstrapper
{
    /// <summary>
    /// The game: once the engine has initialized it, the bootstrapper builds the program's
    /// container (before the game's other listeners hear it is initialized); when the game exits,
    /// the container goes with it.
    /// </summary>
    public class BrivaRixGame : SlotsGame
    {
        private readonly BootstrapperBase _bootstrapper;

        public BrivaRixGame(IPlatform platform, BootstrapperBase bootstrapper, IApplicationExit applicationExit)
            : base(platform)
        {
            _bootstrapper = bootstrapper;
            ApplicationExit = applicationExit;
            // The running game, which the lobby's inner popups stand on.
            ZALVETIA.Common.Model.Utils.Static.Game = this;
            Initialized += () => _bootstrapper.Run(this);
            Exited += OnTerminate;
        }

        /// <summary>
        /// How the player leaves the game (registered in the container).
        /// </summary>
        public IApplicationExit ApplicationExit { get; }

        protected virtual void OnTerminate()
        {
            _bootstrapper.Dispose();
        }
    }
}
