namespace ZALVETIA.Machines.Shared.Slot.BowlProgression
{
    /// <summary>
    /// The bowls' settings: the highest state a bowl's fill reaches (its milestones' count) and how long its
    /// win plays, in milliseconds.
    /// </summary>
    public class BowlConfiguration
    {
        public int MaxState { get; set; } = 3;

        public int WinAnimationDuration { get; set; } = 2000;
    }
}
