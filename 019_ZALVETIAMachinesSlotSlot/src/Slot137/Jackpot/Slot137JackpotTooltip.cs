/*
 * Shows a jackpot tooltip that closes itself after a delay. ShowTooltip opens it and starts a
 * one-shot GameTimer driven by the game's frame pulse, and when the timer expires it goes through
 * the same touch-up handler as a user tap. Whenever the base class builds its hide action, the
 * timer is stopped and detached first, so closing the tooltip by hand leaves no pending timer.
 */
using ZALVETIA.Machines.Slot.CheatArea;
using ZALVETIA.Machines.Slot.Components.JackpotTooltip;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Input;

namespace ZALVETIA.Machines.Slot.Slot.Slot137.Jackpot
{
    internal class Slot137JackpotTooltip : JackpotTooltip
    {
        private readonly int _tooltipHideTime;
        private GameTimer _hideTimer;

        public Slot137JackpotTooltip(
            Evtero.Game game,
            Evtero.Components.GameComponent button,
            Evtero.Components.GameComponent scene,
            AbstractCheatArea cheatArea,
            int tooltipHideTime = 10000)
            : base(game, button, scene, cheatArea)
        {
            _tooltipHideTime = tooltipHideTime;
        }

        public override void ShowTooltip()
        {
            Open();
            StartTimer();
        }

        private void StartTimer()
        {
            // The default delay is 10000, in whatever units GameTimer takes, and a new timer is
            // created on each show.
            _hideTimer = new GameTimer(_tooltipHideTime, _game.FramePulse, GameTimer.TimerMode.OneShot);
            _hideTimer.Elapsed += OnTimer;
            _hideTimer.Start();
        }

        private void OnTimer()
        {
            // Passing nulls reuses the tap-release path to close the tooltip.
            TouchPanelOnUp(null, null);
        }

        private void StopTimer()
        {
            if (_hideTimer == null)
            {
                return;
            }

            _hideTimer.Stop();
            _hideTimer.Elapsed -= OnTimer;
            _hideTimer = null;
        }

        protected override AbstractIntervalAction GetTooltipHideAction()
        {
            StopTimer();
            return base.GetTooltipHideAction();
        }
    }
}
