/*
 * Delays the footer's win message when a big or mega win happens and that feature is enabled.
 * SendWinMessage checks the spin, and the base message is sent at once only for other wins. For a
 * qualifying win, the amount and free-spin count are stored and the Win message is sent later when
 * the runner calls Run.
 */
using ZALVETIA.Machines.Slot.Components;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot122
{
    internal class Slot122FooterEventSenderComponent : FooterEventSenderComponent, IRunnerComponent
    {
        /// <summary>
        /// Set by each CheckWinCondition call; it tells Run whether a delayed Win message is
        /// pending.
        /// </summary>
        private bool _isNeedRun;

        private long _winAmount;

        private double _freeSpinsAmount;

        protected override void SendWinMessage(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse current, ReelsEngine.BaseGame.ReelNetAPI.SpinResponse previous)
        {
            if (!CheckWinCondition(current))
            {
                base.SendWinMessage(current, previous);
            }
        }

        /// <summary>
        /// The awaiter is not used; the message is sent straight away, and only if the last checked
        /// spin qualified.
        /// </summary>
        public void Run(Awaiter<bool> awaiter)
        {
            if (_isNeedRun)
            {
                MachineEnvironment.EventAggregator.SendMessage(new Win(_winAmount, _freeSpinsAmount));
            }
        }

        private bool CheckWinCondition(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse current)
        {
            // A win counts only if its plugin feature is enabled and the helper classifies the win
            // type. For example, a mega win with mega wins disabled gives false here and is sent
            // normally.
            bool hasMegaWin = MachineEnvironment.PluginFeatures.IsMegaWinEnabled && ExtraWinHelper.IsMegaWin(current.WinType);
            bool hasBigWin = MachineEnvironment.PluginFeatures.IsBigWinEnabled && ExtraWinHelper.IsBigWin(current.WinType);

            if (hasMegaWin || hasBigWin)
            {
                _isNeedRun = true;
                _winAmount = current.WinAmount;
                _freeSpinsAmount = current.FreeSpinsAmount;
            }
            else
            {
                _isNeedRun = false;
            }

            return _isNeedRun;
        }
    }
}
