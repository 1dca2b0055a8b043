/*
 * Trail contract: a read-only extended-grid flag, trail setup, and synchronous animation playback.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot414.Features.Trails
{
    public interface ISlot414TrailProcessor
    {
        bool IsExtendedGrid { get; }
        void InitializeTrails();
        void PlayTrailAnimations();
    }
}
