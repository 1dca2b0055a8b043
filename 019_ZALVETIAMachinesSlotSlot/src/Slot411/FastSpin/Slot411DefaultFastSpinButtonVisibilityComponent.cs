using Slots.Common;
using Slots.Common.StagesBase;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Components;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Controllers;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Slot.Slot.Slot411.FastSpin
{
    /// <summary>
    /// Slot411's fast spin button's visibility, as its builder module takes it (in the holder its module names):
    /// the default one, no file giving it more.
    /// </summary>
    public class Slot411DefaultFastSpinButtonVisibilityComponent : DefaultFastSpinButtonVisibilityComponent
    {
        public Slot411DefaultFastSpinButtonVisibilityComponent(string holderName, IStageHolder stageHolder, IEventAggregator eventAggregator,
            FastSpinHighlightController highlightController, IGameStateMachine stateMachine, FastSpinDataProvider fastSpinDataProvider,
            FastSpinButtonController controller, IConditionProvider conditionProvider, ISlotSceneProvider sceneProvider)
            : base(holderName, stageHolder, eventAggregator, highlightController, stateMachine, fastSpinDataProvider, controller,
                conditionProvider, sceneProvider)
        {
        }
    }
}
