using Slots.Common.FastSpin.Configuration;

namespace ZALVETIA.Machines.Slot.Slot.Slot411.FastSpin
{
    /// <summary>Slot411's fast spins' configuration, as its builder module registers it: the plain one, no file giving more.</summary>
    public class Slot411FastSpinConfigurationProvider : FastSpinConfigurationProvider
    {
    }
}
