/*
 * Plays the inherited mega-win presentation only when the spin result's scatter flag is false, so
 * spins that carry a scatter skip it.
 */
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot178
{
    internal class Slot178MegaWinComponent : MegaWinComponent
    {
        public Slot178MegaWinComponent() : base(null)
        {
        }

        public override void Run(Awaiter<bool> awaiter)
        {
            if (!_responseWrapper.SpinGameResponse.spinResult.scatter)
            {
                base.Run(awaiter);
            }
        }
    }
}
