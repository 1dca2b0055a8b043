using Evtero.Actions.Interval;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
    /// <summary>
    /// The auto spins of 94 (AutoSpinGameLogicComponentListener): the ordinary dancer's walk that its component puts
    /// beside the spin's start plays beside the auto spins' start too, which the base puts in the start's place.
    /// </summary>
    public class CabaretRougeAutoSpinGameLogicComponentListener : AutoSpinGameLogicComponentListener
    {
        private OrdinaryDancersComponent _dancer;

        public CabaretRougeAutoSpinGameLogicComponentListener(FooterComponent footerComponent) : base(footerComponent)
        {
        }

        public void SetDancer(OrdinaryDancersComponent dancer)
        {
            _dancer = dancer;
        }

        protected override void CreateAutoSpinAnimation()
        {
            base.CreateAutoSpinAnimation();
            if (_dancer == null)
            {
                return;
            }

            var start = _gameStateMachine.IdleToMakeRequest.Action;
            _gameStateMachine.IdleToMakeRequest.SetLazyAnimation(() => new ParallelInterval(_dancer.DancerAction, start));
        }
    }
}
