/*
 * The tooltip closes itself a set time after it shows. Each show restarts a one-shot timer driven
 * by the game's frame pulse, and when the timer elapses it calls the base touch-up handler with no
 * sender or arguments. Taking the hide action stops and detaches the timer.
 */
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Slot.CheatArea;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Machines.Slot.Slot.Slot137.Jackpot
{
    /// <summary>
    /// The info tooltip of a newer-version scene that closes itself after a delay, as
    /// <see cref="Slot137JackpotTooltip"/> does for the older scenes.
    /// </summary>
    internal class Slot137InfoTooltip : InfoTooltip
    {
        private readonly int _tooltipHideTime;
        private GameTimer _hideTimer;

        public Slot137InfoTooltip(Game game, AbstractButtonNode button, ControlNode tooltip, AbstractCheatArea touchArea, int tooltipHideTime = 10000)
            : base(game, button, tooltip, touchArea)
        {
            _tooltipHideTime = tooltipHideTime;
        }

        public override void ShowTooltip()
        {
            base.ShowTooltip();
            // Stopping first drops any earlier timer and its handler, so repeated shows never
            // stack timers and the delay counts from the latest show.
            StopTimer();
            _hideTimer = new GameTimer(_tooltipHideTime, _game.FramePulse, GameTimer.TimerMode.OneShot);
            _hideTimer.Elapsed += OnTimer;
            _hideTimer.Start();
        }

        private void OnTimer()
        {
            TouchPanelOnUp(null, null);
        }

        private void StopTimer()
        {
            if (_hideTimer == null)
            {
                return;
            }

            _hideTimer.Stop();
            // Detaching keeps a stopped timer from calling OnTimer, and clearing the field makes a
            // repeat StopTimer do nothing.
            _hideTimer.Elapsed -= OnTimer;
            _hideTimer = null;
        }

        protected override AbstractIntervalAction GetTooltipHideAction()
        {
            // A hide by any other route ends the timer here, so it can't trigger a second close
            // later.
            StopTimer();
            return base.GetTooltipHideAction();
        }
    }
}
