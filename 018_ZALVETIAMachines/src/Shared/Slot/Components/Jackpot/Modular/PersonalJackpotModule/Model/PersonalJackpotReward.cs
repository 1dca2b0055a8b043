namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Model
{
    /// <summary>
    /// A personal jackpot won in a route: the jackpot's id and kind, its win and the icon that
    /// triggered it.
    /// </summary>
    public class PersonalJackpotReward
    {
        public int JackpotId { get; set; }

        public string Type { get; set; }

        public long Amount { get; set; }

        public PersonalJackpotTriggerData TriggerData { get; set; }
    }
}
