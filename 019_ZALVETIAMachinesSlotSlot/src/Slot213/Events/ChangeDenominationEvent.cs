namespace ZALVETIA.Machines.Slot.Slot.Slot213.Events
{
    /// <summary>The bet's denomination (its tier, from 1) changed.</summary>
    public class ChangeDenominationEvent
    {
        public ChangeDenominationEvent(int denomination)
        {
            Denomination = denomination;
        }

        public int Denomination { get; }
    }
}
