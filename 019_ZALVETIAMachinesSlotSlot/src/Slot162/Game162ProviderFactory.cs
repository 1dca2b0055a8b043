using ZALVETIA.Machines.Slot.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot162
{
    /// <summary>
    /// Machine 162's provider factory, which its builder reads its answers with: the common net API's start, spin and
    /// scatter converters, as 119's (no file gives 162 converters of its own).
    /// </summary>
    internal class Game162ProviderFactory : NetAPIProviderFactory
    {
    }
}
