using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data.Item;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data
{
    /// <summary>Works out one jackpot's amount as its panel item shows it.</summary>
    public interface IJackpotElementDataCalculator
    {
        NamedJackpot Type { get; }

        JackpotItemData GetData();
    }
}
