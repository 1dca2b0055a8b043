using System;
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Model;

namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Controller
{
    /// <summary>The award zone over the reels: where it stands, how it moves, and the states it plays.</summary>
    public interface IAwardZoneController : IDisposable
    {
        /// <summary>Moves (and resizes) the zone to the model, over the duration in ms, or at once when none is given.</summary>
        AbstractIntervalAction MoveAction(AwardZoneModel awardZone, float? duration);

        /// <summary>Puts the zone at the model at once and shows it at rest.</summary>
        AbstractIntervalAction ResetAction(AwardZoneModel awardZone);

        AbstractIntervalAction WinAction(AwardZoneModel awardZone);

        AbstractIntervalAction HideAction();

        void AnticipationState(AwardZoneModel awardZone);

        void IdleState(AwardZoneModel awardZone);

        /// <summary>Whether the current spin shows the icon on the reel.</summary>
        bool HasAnticipation(int reel, int iconId);
    }
}
