using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using ZALVETIA.Machines.Slot.RespinsSlot;

namespace ZALVETIA.Machines.Slot.Slot.Slot137.Respins
{
    /// <summary>
    /// 137's re-spins' counter panel (137's free spins' animation and 280's panels pass it their
    /// name convention and update delay): the shared counter panel, driven by actions. An animated update plays the
    /// panel's update state and sets the count after the update delay.
    /// </summary>
    public class Slot137RespinCounterPanelComponent : RespinCounterPanelComponent, ISlot137RespinCounterPanel
    {
        private readonly ISlot137RespinCounterNameConvention _nameConvention;

        private readonly int _updateDelay;

        public Slot137RespinCounterPanelComponent(ISlot137RespinCounterNameConvention nameConvention, int updateDelay)
            : base(nameConvention)
        {
            _nameConvention = nameConvention;
            _updateDelay = updateDelay;
        }

        public void ManualUpdate(int count, bool animated)
        {
            if (animated)
            {
                Panel.PostStateMachineEvent(_nameConvention.PanelUpdateState);
            }
            ManualUpdate(count);
        }

        public AbstractIntervalAction GetShowAction(int count)
        {
            return new FuncIntervalAction(() => Show(count), true);
        }

        public AbstractIntervalAction GetManualUpdateAction(int count, bool animated)
        {
            return new SequenceInterval(new EmptyIntervalAction(_updateDelay), new FuncIntervalAction(() => ManualUpdate(count, animated), true));
        }

        public AbstractIntervalAction GetCompleteAction()
        {
            return new FuncIntervalAction(Hide, true);
        }

        public AbstractIntervalAction GetRecoveryAction()
        {
            return new FuncIntervalAction(() => Panel.PostStateMachineEvent(_nameConvention.PanelShowState), true);
        }
    }
}
