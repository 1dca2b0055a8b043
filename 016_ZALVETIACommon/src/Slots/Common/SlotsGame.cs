using System.Linq;
using Evtero;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Input;
using Evtero.Platform;
using Slots.Common.Screen;
using Slots.Common.Utils;

namespace Slots.Common
{
    /// <summary>
    /// The slots application's game: the engine's game loop (with the V3 scenes' readers) on the
    /// platform the host hands in; the start's game is one (the lobby's screens and the machines
    /// take it as a slots game, the automation plug-ins as a V3 game). The platform's touches come
    /// to its screens as the engine's DefaultGameV3 brings them to its root.
    /// </summary>
    public class SlotsGame : GameV3
    {
        private readonly GesturesTranslator _gesturesTranslator;

        public SlotsGame(IPlatform platform)
            : base(platform)
        {
            // The touch panel's points, in the display's pixels, are mapped onto the projection the
            // screens draw in, and each translated event goes to the screens.
            _gesturesTranslator = new GesturesTranslator(Platform.TouchPanel, RenderSupport.DefaultProjectionState.Description.Planes, ViewPort.Empty);
            _gesturesTranslator.Translated += SendEvent;
            // A gesture reaches no one until retained: the held touch (LongTouchEvent) that the
            // video slots' spin button, the cheat areas and the ships read, and the tap (TapEvent)
            // that the cheat areas and the tooltips that close on a tap read.
            _gesturesTranslator.GesturesGroup.LongTap.Retain();
            _gesturesTranslator.GesturesGroup.Tap.Retain();
            GameView.DisplayModeChange += GameView_DisplayModeChange;
            GameView_DisplayModeChange(GameView.CurrentDisplayMode);
        }

        /// <summary>
        /// The screen that the lobby and its popups lay out on.
        /// </summary>
        public DeviceScreen DeviceScreen { get; } = new DeviceScreen();

        /// <summary>The host's screens, which a machine turns to its orientation.</summary>
        public ScreenManager ScreenManager { get; set; }

        private void GameView_DisplayModeChange(DisplayMode mode)
        {
            _gesturesTranslator.CoordinateSystem = RenderSupport.DefaultProjectionState.Description.Planes;
            _gesturesTranslator.ViewPort = new ViewPort(0, 0, mode.Width, mode.Height);
            // The game's viewport, the display's pixels that it draws on (its rasterizer's viewport is off: the GL viewport is
            // the whole target), onto which the automation's touches (the communicator's PushControlCommand) are mapped.
            RenderSupport.DefaultRasterizerContext.ViewPort = _gesturesTranslator.ViewPort;
        }

        /// <summary>
        /// A touch's event goes to the screens on the game, the top one first, until one takes it (as
        /// a scene hands it to its children).
        /// </summary>
        private void SendEvent(Event e)
        {
            foreach (var screen in Children.Where(c => c.Visible && c.InUpdateRenderLoop).OrderBy(c => c.DrawOrder).Reverse().OfType<IEventListener>().ToList())
            {
                screen.SendEvent(e);
                if (e.IsAccepted)
                {
                    break;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _gesturesTranslator.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
