using Slots.Common;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Components;
using AutoSpinEvents = ZALVETIA.Machines.Slot.Events.AutoSpinEvents;
using FreeSpins = ReelsEngine.EventArgs.FreeSpins;
using ReSpins = ReelsEngine.EventArgs.ReSpins;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// Follows the slot's free spins, respins and auto spins from the messages the game sends, and moves the
    /// slot state the components read (and are told of) with them.
    /// </summary>
    public class SlotStateListener : ListenerSlotComponent,
        IListener<FreeSpins.Start>, IListener<FreeSpins.Recovery>, IListener<FreeSpins.End>,
        IListener<ReSpins.Start>, IListener<ReSpins.Recovery>, IListener<ReSpins.End>,
        IListener<AutoSpinEvents.Start>, IListener<AutoSpinEvents.End>
    {
        private SlotStateProvider _slotState;

        public bool IsFreeSpins { get; private set; }

        public bool IsReSpins { get; private set; }

        public bool IsAutoSpins { get; private set; }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _slotState = context.SlotState;
        }

        public void Handle(FreeSpins.Start message)
        {
            BeginFreeSpins();
        }

        public void Handle(FreeSpins.Recovery message)
        {
            BeginFreeSpins();
        }

        public void Handle(FreeSpins.End message)
        {
            IsFreeSpins = false;
            _slotState?.EndFreeSpins(CurrentResponse);
        }

        public void Handle(ReSpins.Start message)
        {
            IsReSpins = true;
        }

        public void Handle(ReSpins.Recovery message)
        {
            IsReSpins = true;
        }

        public void Handle(ReSpins.End message)
        {
            IsReSpins = false;
        }

        public void Handle(AutoSpinEvents.Start message)
        {
            IsAutoSpins = true;
            _slotState?.SetAutospins(true);
        }

        public void Handle(AutoSpinEvents.End message)
        {
            IsAutoSpins = false;
            _slotState?.SetAutospins(false);
        }

        private void BeginFreeSpins()
        {
            if (IsFreeSpins)
            {
                return;
            }
            IsFreeSpins = true;
            // Free spins that the slot's own spins won (and restored ones) are its regular free spins.
            _slotState?.BeginFreeSpins(CurrentResponse, true);
        }
    }
}
