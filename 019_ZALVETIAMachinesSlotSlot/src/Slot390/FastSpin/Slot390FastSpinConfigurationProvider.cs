using Slots.Common.FastSpin.Configuration;

namespace ZALVETIA.Machines.Slot.Slot.Slot390.FastSpin
{
    /// <summary>Slot390's fast spins' configuration, as Slot409's fast spin module registers it: the plain one, no file giving more.</summary>
    public class Slot390FastSpinConfigurationProvider : FastSpinConfigurationProvider
    {
    }
}
