namespace ZALVETIA.Machines.Slot.Slot.Slot184.Events
{
    /// <summary>
    /// Asks for the symbols' upgrade animation of a stage; its sender may wait until the listener
    /// releases it.
    /// </summary>
    internal class Slot184UpgradeSymbolsEvent : AwaitEvent
    {
        public int CurrentStage { get; }

        public Slot184UpgradeSymbolsEvent(int currentStage)
        {
            CurrentStage = currentStage;
        }
    }
}
