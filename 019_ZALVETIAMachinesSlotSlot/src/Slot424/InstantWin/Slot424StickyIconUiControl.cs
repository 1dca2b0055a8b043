using Evtero;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.InstantWin
{
    /// <summary>
    /// A re-spin's sticky icon over its cell (its id the icon the cell stopped on), with the multiplier a boost puts on it.
    /// Its scene (slot/sticky_icon/scene.object), text (multiplier_txt) and animation (show_multiplier) are invented:
    /// no file names them.
    /// </summary>
    [NotUniquePerMoment(20)]
    [DynamicSlotResource("slot/sticky_icon/scene.object")]
    public class Slot424StickyIconUiControl : UiControl, IMovableIcon
    {
        private const string MultiplierText = "multiplier_txt";
        private const string ShowMultiplierAnimation = "show_multiplier";

        private ControlNode _sceneNode;

        public Slot424StickyIconUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        public AbstractNode Node => this;

        public Point CurrentPosition { get; set; }

        public void SetMultiplier(int multiplier)
        {
            _sceneNode.FindById<MultilineBitmapTextNode>(MultiplierText).TextRenderer.Text = $"X{multiplier}";
        }

        public AbstractIntervalAction ShowMultiplierAction() => _sceneNode.GetAnimation(ShowMultiplierAnimation);

        protected override void InitializeComponents()
        {
            base.InitializeComponents();
            _sceneNode = _sceneObject as ControlNode;
        }
    }
}
