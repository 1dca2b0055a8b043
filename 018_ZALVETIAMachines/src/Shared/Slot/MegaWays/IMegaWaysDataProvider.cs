namespace ZALVETIA.Machines.Shared.Slot.MegaWays
{
    /// <summary>
    /// A MegaWays machine's ways: how many ways the reels give this spin, taken anew after a reset.
    /// </summary>
    public interface IMegaWaysDataProvider
    {
        long GetMegaWaysCount();

        void Reset();
    }
}
