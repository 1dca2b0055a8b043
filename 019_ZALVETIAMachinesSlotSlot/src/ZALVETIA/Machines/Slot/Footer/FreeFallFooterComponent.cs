using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.SlotUi.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Footer
{
    /// <summary>
    /// The footer of the free-fall machines: on the game state machine, as a regular or free spin that wins is
    /// left for the next fall, the footer goes to skip (the win's animations may be ended), unless auto spins run.
    /// Its machines put the free-fall footer in busy-spin or in skip on their own events.
    /// </summary>
    public class FreeFallFooterComponent : FooterWithGameStateMachine
    {
        protected SpinStopFooter _freeFallFooter;

        protected override SpinStopFooter CreateFooter(LoadContext context, ISlotFooter footerScene)
        {
            return _freeFallFooter = base.CreateFooter(context, footerScene);
        }

        public override void Subscribe()
        {
            base.Subscribe();
            if (GameStateMachine == null)
            {
                return;
            }
            GameStateMachine.RegularSpin.ParamedExited += ToSkip;
            GameStateMachine.FreeSpin.ParamedExited += ToSkip;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.RegularSpin.ParamedExited -= ToSkip;
                GameStateMachine.FreeSpin.ParamedExited -= ToSkip;
            }
            base.Unsubscribe();
        }

        protected virtual void ToSkip(SpinResponse current, SpinResponse previous)
        {
            if (current?.WinLines != null && current.WinLines.Count > 0 && !_freeFallFooter.IsAutoSpins)
            {
                ToSkipInternal();
            }
        }

        protected void ToSkipInternal()
        {
            _freeFallFooter.ToSkip();
        }
    }
}
