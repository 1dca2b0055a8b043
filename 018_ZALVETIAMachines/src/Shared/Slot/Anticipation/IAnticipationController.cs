namespace ZALVETIA.Machines.Shared.Slot.Anticipation
{
    /// <summary>The anticipation of the spin that plays now, by reel.</summary>
    public interface IAnticipationController
    {
        /// <summary>The reel's anticipation; null where it anticipates nothing.</summary>
        IReelAnticipationResult GetResult(int reelIndex);
    }
}
