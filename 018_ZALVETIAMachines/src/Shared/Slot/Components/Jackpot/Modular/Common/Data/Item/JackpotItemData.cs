namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data.Item
{
    /// <summary>What a jackpot panel's item shows: the jackpot's amount.</summary>
    public class JackpotItemData
    {
        public JackpotItemData(long amount)
        {
            Amount = amount;
        }

        public long Amount { get; }
    }
}
