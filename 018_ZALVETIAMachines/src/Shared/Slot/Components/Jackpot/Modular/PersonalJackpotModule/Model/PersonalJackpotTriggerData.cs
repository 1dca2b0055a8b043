using Evtero;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Model
{
    /// <summary>
    /// Where the icon that triggered a personal jackpot stands (X the line, Y the reel).
    /// </summary>
    public class PersonalJackpotTriggerData
    {
        public Point IconLocation { get; set; }
    }
}
