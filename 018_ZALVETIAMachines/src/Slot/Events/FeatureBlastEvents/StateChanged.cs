namespace ZALVETIA.Machines.Slot.Events.FeatureBlastEvents
{
    /// <summary>The feature blast turned on (the bet reached the blast bet) or off.</summary>
    public class StateChanged
    {
        public StateChanged(bool active)
        {
            Active = active;
        }

        public bool Active { get; }
    }
}
