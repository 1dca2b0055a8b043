/*
 * Turns free spin Start, UpdateCount and End messages into events for the panel component. Each
 * event passes whether the current scatter response is in magic orb mode, using the start game
 * response when there is none. The events start with empty handlers, so raising them needs no null
 * check.
 */
using ZALVETIA.Machines.Slot.Components;
using ReelsEngine.BaseGame;
using static ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;
using System;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenFreeSpinStateProvider : ListenerSlotComponent,
        IListener<Start>, IListener<End>, IListener<UpdateCount>
    {
        public void Handle(Start message)
        {
            // Only a start with no spins counted yet raises BeginFreeSpin; any other start raises
            // nothing.
            if (message.CurrentFreeSpins == 0)
            {
                BeginFreeSpin(IsMagicOrb(GameStateMachine.Scatter.CurrentResponse));
            }
        }

        public void Handle(UpdateCount message)
        {
            FreeSpin(IsMagicOrb(GameStateMachine.Scatter.CurrentResponse));
        }

        public void Handle(End message)
        {
            EndFreeSpin();
        }

        private bool IsMagicOrb(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse current)
        {
            // Free-spin mode id 2 marks the magic orb mode (free spins recovered at the start: the start's last spin's).
            return (current ?? StartGameResponse).freeSpinModeId == 2;
        }

        public event Action<bool> BeginFreeSpin = a =>
        {
        };

        public event Action<bool> FreeSpin = a =>
        {
        };

        public event Action EndFreeSpin = () =>
        {
        };
    }
}
