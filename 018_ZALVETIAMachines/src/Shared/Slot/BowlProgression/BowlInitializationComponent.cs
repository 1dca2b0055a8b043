/*
 * At initialization, sets every bowl to the state its milestone total has reached; before any
 * spin, the start answer's milestones are used.
 */
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.BowlProgression
{
    /// <summary>
    /// Shows the bowls' states as the game starts.
    /// </summary>
    public class BowlInitializationComponent : SlotComponent
    {
        private readonly BowlsController _bowlsController;

        public BowlInitializationComponent(BowlsController bowlsController)
        {
            _bowlsController = bowlsController;
        }

        public override void Initialize()
        {
            _bowlsController.SetProgress();
        }
    }
}
