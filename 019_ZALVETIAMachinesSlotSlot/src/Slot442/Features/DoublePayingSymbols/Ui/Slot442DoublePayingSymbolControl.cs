/*
 * Overlay control for a double-paying symbol whose scene object is driven by state machine events:
 * show, waited on for one second, plus win and static.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.DoublePayingSymbols.Ui
{
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Ext;
    using Evtero.Scene.V3;
    using Slots.Common.Scene.Resources;
    using Slots.Common.Scene.Resources.Slot;
    using Slots.Common.Screen;

    [NotUniquePerMoment(30)]
    [DynamicSlotResource("slot/sticky_wild/multiplier.object")]
    public class Slot442DoublePayingSymbolControl : UiControl
    {
        private const int AnimationDelay = 1000;
        private ControlNode _internalStatesNode;

        public Slot442DoublePayingSymbolControl(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();

            // The cast gives null if the scene object is not a ControlNode, and every event method
            // would then throw NullReferenceException.
            _internalStatesNode = _sceneObject as ControlNode;
        }

        public AbstractIntervalAction ShowAction()
        {
            return _internalStatesNode.PostStateMachineEventAndWait("show", AnimationDelay);
        }

        public AbstractIntervalAction WinAction()
        {
            return new FuncIntervalAction(() => _internalStatesNode.PostStateMachineEvent("win"));
        }

        /// <summary>
        /// Unlike ShowAction and WinAction, this posts its event at once instead of returning an
        /// action to schedule.
        /// </summary>
        public void StaticAction()
        {
            _internalStatesNode.PostStateMachineEvent("static");
        }
    }
}
