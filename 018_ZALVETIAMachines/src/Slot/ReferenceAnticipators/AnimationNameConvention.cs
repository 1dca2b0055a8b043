namespace ZALVETIA.Machines.Slot.ReferenceAnticipators
{
    /// <summary>
    /// The states a reference object's flight plays on the object it draws: its start, which machines name
    /// (122's "anim" and "bat_fly"), and its stop (as 122's and 146's activators play it; the defaults "start"
    /// and "default", the stop as the wilds' name convention's, are invented).
    /// </summary>
    public class AnimationNameConvention
    {
        public virtual string GetStartStateName()
        {
            return "start";
        }

        public virtual string GetStopStateName()
        {
            return "default";
        }
    }
}
