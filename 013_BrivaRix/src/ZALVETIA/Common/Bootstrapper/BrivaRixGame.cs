using Evtero;
using Evtero.Events;
using Evtero.Input;
using Evtero.Platform;
using Slots.Common;
using ZALVETIA.Common.Utils;

namespace ZALVETIA.Common.Bootstrapper
{
    /// <summary>
    /// The game: once the engine has initialized it, the bootstrapper builds the program's
    /// container (before the game's other listeners hear it is initialized); when the game exits,
    /// the container goes with it. The device's back key (Escape) goes to the views on the navigation
    /// stack, the top one first.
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
            platform.Keyboard.KeyDown += OnKeyDown;
        }

        private void OnKeyDown(KeyEvent key)
        {
            if (key.KeyCode == Keys.Escape && ZALVETIA.Common.Model.Utils.Static.NavigationStack.NavigateBack())
            {
                key.Accept();
            }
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
