/*
 * Footer that tracks respin state: respin Start and End messages switch its respin mode. A regular
 * spin with win lines during manual respins triggers a skip, and stopping autospin during respins
 * ends any running spin-to-idle action.
 */
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Events.FooterEvents;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Actions;
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.SlotUi.Footer;

namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
    internal class CabaretRougeFooterComponent : FooterWithGameStateMachine, IListener<CabaretRougeRespins.Start>, IListener<CabaretRougeRespins.End>, IListener<StopAutoSpinPressed>
    {
        /// <summary>
        /// Builds a CabaretFooter from the current autospin flag and the event aggregator through
        /// PostConstructionFactory.
        /// </summary>
        protected override SpinStopFooter CreateFooter(LoadContext context, ISlotFooter footerScene)
        {
            return PostConstructionFactory.Create(() => new CabaretFooter(context.ResponseWrapper.AutoSpinEnabled, MachineEnvironment.EventAggregator), footerScene);
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.RegularSpin.ParamedExited += ToSkip;
        }
        public override void Unsubscribe()
        {
            base.Unsubscribe();
            if (GameStateMachine != null)
            {
                GameStateMachine.RegularSpin.ParamedExited -= ToSkip;
            }
        }
        /// <summary>
        /// Skips only when respins are on, the response has at least one win line and autospin is
        /// off; a null WinLines list counts as none.
        /// </summary>
        private void ToSkip(SpinResponse response, SpinResponse previous)
        {
            if (_footer.IsReSpins && response.WinLines != null && response.WinLines.Count > 0 && !_footer.IsAutoSpins)
            {
                _footer.ToSkip();
            }
        }

        public void Handle(CabaretRougeRespins.Start message)
        {
            _footer.SetReSpinMode(true);
        }

        public void Handle(CabaretRougeRespins.End message)
        {
            _footer.SetReSpinMode(false);
        }

        /// <summary>
        /// Does nothing outside respins; inside, an unfinished spin-to-idle action is ended before
        /// autospin mode is switched off.
        /// </summary>
        public void Handle(StopAutoSpinPressed message)
        {
            if (_footer.IsReSpins)
            {
                if (GameStateMachine.RegularSpinToIdle.Action != null && !GameStateMachine.RegularSpinToIdle.Action.IsDone)
                {
                    GameStateMachine.RegularSpinToIdle.Action.End();
                }
                _footer.SetAutoSpinMode(false);
            }
        }
    }
}
