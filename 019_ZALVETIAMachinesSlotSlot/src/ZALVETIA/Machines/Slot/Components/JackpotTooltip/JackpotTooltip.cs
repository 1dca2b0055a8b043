using System;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Input;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.CheatArea;

namespace ZALVETIA.Machines.Slot.Components.JackpotTooltip
{
    /// <summary>
    /// A jackpot button's tooltip: shown with its "show" animation, it closes with its "hide" animation on the next touch
    /// released anywhere. While it shows, the reels' cheat area takes no touches, so the touch that closes it picks no
    /// outcome.
    /// </summary>
    public class JackpotTooltip
    {
        protected readonly Game _game;
        protected readonly GameComponent _button;
        protected readonly GameComponent _tooltip;
        protected readonly AbstractCheatArea _cheatArea;
        private ActionActivator _activator;

        public JackpotTooltip(Game game, GameComponent button, GameComponent scene, AbstractCheatArea cheatArea)
        {
            _game = game;
            _button = button;
            _tooltip = scene;
            _cheatArea = cheatArea;
        }

        /// <summary>The tooltip has finished showing.</summary>
        public event Action OnTooltipShowed;

        public bool IsShowed { get; private set; }

        /// <summary>Shows the tooltip (the button's press).</summary>
        public virtual void ShowTooltip()
        {
            Open();
        }

        /// <summary>Closes the tooltip at once if it shows (the machine's end).</summary>
        public void Close()
        {
            if (IsShowed)
            {
                TouchPanelOnUp(null, null);
            }
            _activator?.End();
        }

        protected void Open()
        {
            if (IsShowed)
            {
                return;
            }
            IsShowed = true;
            _cheatArea?.SetIsTouchable(false);
            Play(new SequenceInterval(GetTooltipShowAction(), new FuncIntervalAction(() =>
            {
                // Listens for the closing touch only once shown, so the touch that opened it does not close it.
                _game.Platform.TouchPanel.Up += TouchPanelOnUp;
                OnTooltipShowed?.Invoke();
            })));
        }

        /// <summary>Any touch released hides the shown tooltip.</summary>
        protected void TouchPanelOnUp(Touch touch, Touch previous)
        {
            _game.Platform.TouchPanel.Up -= TouchPanelOnUp;
            if (!IsShowed)
            {
                return;
            }
            IsShowed = false;
            Play(new SequenceInterval(GetTooltipHideAction(), new FuncIntervalAction(() => _cheatArea?.SetIsTouchable(true))));
        }

        protected virtual AbstractIntervalAction GetTooltipShowAction()
        {
            return _tooltip.GetAnimation("show");
        }

        protected virtual AbstractIntervalAction GetTooltipHideAction()
        {
            return _tooltip.GetAnimation("hide");
        }

        private void Play(AbstractIntervalAction action)
        {
            _activator?.Stop();
            _activator = new ActionActivator(_game.FramePulse, action);
            _activator.Start();
        }
    }
}
