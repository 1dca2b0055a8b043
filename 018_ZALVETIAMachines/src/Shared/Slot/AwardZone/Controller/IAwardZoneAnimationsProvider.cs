namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Controller
{
    /// <summary>The states the award zone's node plays: at rest, while an anticipation runs, on a win, hidden.</summary>
    public interface IAwardZoneAnimationsProvider
    {
        string IdleState { get; }

        string AnticipationState { get; }

        string WinState { get; }

        string HideState { get; }
    }
}
