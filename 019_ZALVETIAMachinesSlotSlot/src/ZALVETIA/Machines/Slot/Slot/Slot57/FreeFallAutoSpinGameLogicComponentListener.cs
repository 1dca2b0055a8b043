using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Slot.Slot.Slot57
{
    /// <summary>
    /// The auto spins of a free-fall machine (93's): counted and played as AutoSpinGameLogicComponentListener does on a
    /// game state machine, keeping the spin's start and win animations that the machine's free-fall action plans set
    /// (the falls go on from the wins), where the base puts the auto spins' line animation in their place (a reading).
    /// </summary>
    public class FreeFallAutoSpinGameLogicComponentListener : AutoSpinGameLogicComponentListener
    {
        public FreeFallAutoSpinGameLogicComponentListener(FooterComponent footerComponent) : base(footerComponent)
        {
        }

        protected override void CreateAutoSpinAnimation()
        {
        }
    }
}
