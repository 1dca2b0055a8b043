/*
 * Reuses Slot401Builder unchanged with Slot418BuilderModule. The only change is the social jackpot
 * dependency constant, which is returned as the fixed string "Slot418MegaJackpot".
 */
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Slot.Slot418;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot418Builder : Slot401Builder<Slot418BuilderModule>
    {
        public Slot418Builder(SlotBootstrapper bootstrapper)
            : base(bootstrapper)
        {
        }

        protected override string SocialJackpotDependencyConstant()
        {
            return "Slot418MegaJackpot";
        }
    }
}
