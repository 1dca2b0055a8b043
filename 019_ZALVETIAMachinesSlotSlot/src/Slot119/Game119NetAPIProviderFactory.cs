using ZALVETIA.Machines.Slot.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot119
{
    /// <summary>
    /// Machine 119's provider factory, which 122's, 153's, 164's and 193's builders read their answers with: the
    /// common net API's start, spin and scatter converters (no file gives 119 converters of its own).
    /// </summary>
    internal class Game119NetAPIProviderFactory : NetAPIProviderFactory
    {
    }
}
