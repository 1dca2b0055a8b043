/*
 * Specialises Slot390Builder for Slot430 with Slot430BuilderModule by overriding two value hooks.
 * The fast-spin feature type becomes FeatureType.ShowBetButtonImi1282, and the social jackpot
 * constant becomes "Slot430MegaJackpot". This class registers no components itself.
 */
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Slot.Slot430.Module;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot430Builder : Slot390Builder<Slot430BuilderModule>
    {
        public Slot430Builder(SlotBootstrapper bootstrapper)
            : base(bootstrapper)
        {
        }

        protected override FeatureType GetFastSpinFeatureType()
        {
            return FeatureType.ShowBetButtonImi1282;
        }

        protected override string GetSocialJackpotConstant()
        {
            return "Slot430MegaJackpot";
        }
    }
}
