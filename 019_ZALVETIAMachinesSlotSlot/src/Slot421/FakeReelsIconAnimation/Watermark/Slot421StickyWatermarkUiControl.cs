/*
 * A UI control that acts as a movable icon: it returns itself as its node and stores the grid
 * point it occupies, which callers set. Its scene object is located through a path template with
 * one placeholder.
 */
using JetBrains.Annotations;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;
using Evtero;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.FakeReelsIconAnimation.Watermark
{
    [PublicAPI]
    [NotUniquePerMoment(35)]
    [DynamicSlotResource("slot/frame/{0}.object")]
    public class Slot421StickyWatermarkUiControl : UiControl, IMovableIcon
    {
        public AbstractNode Node => this;
        
        public Point CurrentPosition { get; set; }

        public Slot421StickyWatermarkUiControl(AbstractNode rootNode) : base(rootNode) {}
    }
}
