/*
 * Adds nothing to Slot309SpinReelProgressController; it only gives Slot376 its own type to
 * register.
 */
using ZALVETIA.Machines.Shared.Slot.ReelEngineTools;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot309.Progress;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Features.WildProgressByBet
{
    /// <summary>Slot376's progress on the reels: 309's cells' marks.</summary>
    public class Slot376SpinReelProgressController : Slot309SpinReelProgressController
    {
        /// <summary>
        /// Passes both dependencies straight to 309's constructor.
        /// </summary>
        public Slot376SpinReelProgressController(ISlotSceneProvider sceneProvider, ReelEngineOverlappingIconsController overlappingIconsController)
            : base(sceneProvider, overlappingIconsController)
        {
        }
    }
}
