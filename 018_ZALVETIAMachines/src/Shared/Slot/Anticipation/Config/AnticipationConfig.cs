namespace ZALVETIA.Machines.Shared.Slot.Anticipation.Config
{
    /// <summary>A machine's anticipation settings, as its config gives them.</summary>
    public class AnticipationConfig : IAnticipationConfig
    {
        public int SpinSpeed { get; set; }

        public int AccelerationDuration { get; set; }

        public int Duration { get; set; }
    }
}
