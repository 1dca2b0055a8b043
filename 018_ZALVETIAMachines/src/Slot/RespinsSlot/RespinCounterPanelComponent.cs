using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    /// <summary>
    /// The panel that counts a machine's re-spins left (its callers: 212's builder and re-spin feature
    /// handler, 137's counter panel): the panel and its count text are looked up by the machine's name convention; the
    /// panel is shown and hidden by its states and the text shows the count.
    /// </summary>
    public class RespinCounterPanelComponent : SlotComponent, IRespinCounterPanel
    {
        protected readonly IRespinCounterNameConvention NameConvention;

        protected AbstractNode Panel;

        protected BitmapTextNode CounterText;

        protected int Count;

        public RespinCounterPanelComponent(IRespinCounterNameConvention nameConvention)
        {
            NameConvention = nameConvention;
        }

        public override void Initialize()
        {
            base.Initialize();
            Panel = MachineEnvironment.SlotScene.FindById<AbstractNode>(NameConvention.PanelName);
            CounterText = MachineEnvironment.SlotScene.FindById<BitmapTextNode>(NameConvention.CounterTextName);
        }

        public void Show(int count)
        {
            ManualUpdate(count);
            Panel.PostStateMachineEvent(NameConvention.PanelShowState);
        }

        public void Decrement()
        {
            ManualUpdate(Count - 1);
        }

        public void Hide()
        {
            Panel.PostStateMachineEvent(NameConvention.PanelHideState);
        }

        /// <summary>Shows the given count at once, with no panel state.</summary>
        public void ManualUpdate(int count)
        {
            Count = count;
            CounterText.TextRenderer.Text = count.ToString();
        }
    }
}
