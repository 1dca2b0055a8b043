/*
 * Extends the default fast-spin button visibility so the button is shown only while the
 * ShouldShowFastSpinButton condition holds. Every other behaviour stays with the base component,
 * since only ShowButton is overridden.
 */
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Components;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Controllers;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using ZALVETIA.Machines.Slot.Scene;
using Slots.Common;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.FastSpin
{
    public class Slot409FastSpinButtonVisibilityComponent : DefaultFastSpinButtonVisibilityComponent
    {
        private readonly ICondition _shouldShowFastSpinButtonCondition;

        public Slot409FastSpinButtonVisibilityComponent(
            string holderName,
            IStageHolder stageHolder,
            IEventAggregator eventAggregator,
            FastSpinHighlightController highlightController,
            IGameStateMachine stateMachine,
            FastSpinDataProvider fastSpinDataProvider,
            FastSpinButtonController controller,
            IConditionProvider conditionProvider,
            ISlotSceneProvider sceneProvider) : base(holderName, stageHolder, eventAggregator, highlightController,
            stateMachine, fastSpinDataProvider, controller, conditionProvider, sceneProvider)
        {
            // Looked up once at construction. The condition itself is evaluated on each ShowButton
            // call, so its result can change between calls.
            _shouldShowFastSpinButtonCondition = conditionProvider.GetCondition<ICondition>("ShouldShowFastSpinButton");
        }

        protected override void ShowButton()
        {
            // When the condition fails, the base ShowButton is skipped entirely and the button
            // keeps whatever state it already had.
            if (!_shouldShowFastSpinButtonCondition.IsSatisfied())
            {
                return;
            }

            base.ShowButton();
        }
    }
}
