using ZALVETIA.Machines.Slot.Config;

namespace ZALVETIA.Machines.Shared
{
    /// <summary>Gives a machine's own configuration (its custom game config) by game id.</summary>
    public interface ISlotConfigManager
    {
        T LoadCustomConfig<T>(int subGameId) where T : ICustomGameConfig, new();
    }
}
