namespace ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator
{
    /// <summary>An anticipator that shows nothing (no anticipation, or fast spin).</summary>
    public class NullReelAnticipator : IReelAnticipator
    {
        public void StartAnticipation()
        {
        }

        public void EndAnticipation()
        {
        }
    }
}
