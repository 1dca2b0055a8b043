namespace ZALVETIA.Machines.Slot.Slot.Slot213.Events
{
    /// <summary>Asks whether the bet may change (the change bet popup answers); Name says who asks.</summary>
    public class BetChangeRequestEvent
    {
        public BetChangeRequestEvent(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
