using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data.Item;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data.Panel
{
    /// <summary>The amounts a machine's jackpot panel shows, by jackpot.</summary>
    public interface IJackpotPanelDataProvider
    {
        JackpotItemData GetDataForType(NamedJackpot type);
    }
}
