using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.StickyTallWild.Ui;

/// <summary>
/// The tall wild that covers a reel of the full reel wilds feature, one a reel (at most five), as its
/// controller makes them. Its resource's name and its state event ("show_" and the row of the wild it grows from) are
/// invented, as the scattered wilds' control beside it names its own.
/// </summary>
[NotUniquePerMoment(5)]
[DynamicSlotResource("slot/sticky_wild/tall_wild.object")]
public class Slot442StickyTallWildControl : UiControl
{
    /// <summary>As long as the controller's whole feature (its TotalAnimationDelay).</summary>
    private const int ShowAnimationDelay = 1000;

    private ControlNode _internalStatesNode;

    public Slot442StickyTallWildControl(AbstractNode rootNode) : base(rootNode)
    {
    }

    protected override void InitializeComponents()
    {
        base.InitializeComponents();

        _internalStatesNode = _sceneObject as ControlNode;
    }

    /// <summary>The wild grows over its reel from the row it stands on.</summary>
    public AbstractIntervalAction ShowAnimation(int line)
    {
        return _internalStatesNode.PostStateMachineEventAndWait($"show_{line}", ShowAnimationDelay);
    }
}
