/*
 * Joins the anticipation provider to its controller for as long as the slot component is
 * initialized, undoing the join on deinitialize.
 */
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.Anticipation
{
    /// <summary>The slot's anticipation: joins the machine's anticipation controller to its provider as the slot initializes.</summary>
    public class AnticipationComponent : SlotComponent
    {
        private readonly IAnticipationController _controller;
        private readonly IAnticipationProvider _provider;

        public AnticipationComponent(IAnticipationController controller, IAnticipationProvider provider)
        {
            _controller = controller;
            _provider = provider;
        }

        public override void Initialize()
        {
            base.Initialize();
            _provider.SetController(_controller);
        }

        public override void Deinitialize()
        {
            // With no controller, the provider reports no anticipation and hands out a null
            // anticipator for every reel.
            _provider.SetController(null);
            base.Deinitialize();
        }
    }
}
