namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Controller
{
    /// <summary>The award zone's states by invented names (README), as the machines' other nodes name theirs.</summary>
    public class AwardZoneAnimationsProvider : IAwardZoneAnimationsProvider
    {
        public string IdleState => "idle";

        public string AnticipationState => "anticipation";

        public string WinState => "win";

        public string HideState => "hide";
    }
}
