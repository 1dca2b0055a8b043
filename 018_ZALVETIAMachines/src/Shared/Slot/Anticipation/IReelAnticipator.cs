namespace ZALVETIA.Machines.Shared.Slot.Anticipation
{
    /// <summary>What a reel shows while it anticipates (a highlight, a faster spin, a sound): started and ended together.</summary>
    public interface IReelAnticipator
    {
        void StartAnticipation();

        void EndAnticipation();
    }
}
