using Slots.Common.Controllers;
using ZALVETIA.Machines.Core.Conditions;

namespace ZALVETIA.Machines.Shared.Slot.SlotControllerBaseInfra
{
    /// <summary>
    /// A controller of the slot's own (Slot409's fast spin button's) launched with the slot where its visibility
    /// condition holds: it is built through the flow's controller factory then, and not at all where it doesn't.
    /// </summary>
    public class SlotControllerFactory<T> : ISlotControllerFactory where T : class
    {
        private readonly IControllerFactory _controllerFactory;
        private readonly ICondition _visibilityCondition;

        public SlotControllerFactory(IControllerFactory controllerFactory, ICondition visibilityCondition)
        {
            _controllerFactory = controllerFactory;
            _visibilityCondition = visibilityCondition;
        }

        public async void Launch()
        {
            if (_visibilityCondition != null && !_visibilityCondition.IsSatisfied())
            {
                return;
            }

            await _controllerFactory.CreateEx<T>(null).BuildAsync();
        }
    }
}
