/*
 * UI control for the add-wild overlay. After initialization it keeps its scene object as a
 * ControlNode. PlayAction returns an action that posts the "play" event to that node's state
 * machine and waits a fixed 2333.
 */
using ZALVETIA.Machines.Slot.Actions;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.ScatteredRandomWilds.Ui;

[NotUniquePerMoment(30)]
[DynamicSlotResource("slot/sticky_wild/add_wild.object")]
public class Slot442ScatteredRandomWildsControl : UiControl
{
    private const int WildShowAnimationDelay = 2333;
    
    private ControlNode _internalStatesNode;

    public Slot442ScatteredRandomWildsControl(AbstractNode rootNode) : base(rootNode)
    {
    }

    protected override void InitializeComponents()
    {
        base.InitializeComponents();

        // The as cast leaves the field null when the scene object is not a ControlNode.
        _internalStatesNode = _sceneObject as ControlNode;
    }

    public AbstractIntervalAction PlayAction()
    {
        return _internalStatesNode.PostStateMachineEventAndWait("play", WildShowAnimationDelay);
    }
}
