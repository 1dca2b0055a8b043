using ZALVETIA.Machines.Slot.Components.JackpotComponent;

namespace ZALVETIA.Machines.Slot.Slot.Slot141
{
    /// <summary>
    /// Machine 141's custom config, which 164's and 193's builders load: the jackpot config its multi-engine jackpot panel
    /// reads (nothing more is read from it).
    /// </summary>
    public class Slot141Config : JackpotConfig
    {
    }
}
