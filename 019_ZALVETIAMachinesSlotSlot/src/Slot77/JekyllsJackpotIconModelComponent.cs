using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot77
{
    /// <summary>
    /// The jackpot machines' icons: the symbol icon model over the icons scene (no file sets them apart from it).
    /// </summary>
    public class JekyllsJackpotIconModelComponent : SymbolIconModelComponent
    {
    }
}
