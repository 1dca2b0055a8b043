namespace ZALVETIA.Machines.Slot.Slot.Slot377.Providers.StartGame
{
    /// <summary>Slot377's pay table, as its start answered it: what an icon pays for each coin of the bet.</summary>
    public interface ISlot377MaasPayTableProvider
    {
        double GetPrice(int iconId);
    }
}
