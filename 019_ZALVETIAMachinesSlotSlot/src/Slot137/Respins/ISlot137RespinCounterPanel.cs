using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot137.Respins
{
    /// <summary>The re-spins' counter panel as 137's free spins' animation drives it, by actions.</summary>
    public interface ISlot137RespinCounterPanel
    {
        void ManualUpdate(int count, bool animated);

        AbstractIntervalAction GetShowAction(int count);

        AbstractIntervalAction GetManualUpdateAction(int count, bool animated);

        AbstractIntervalAction GetCompleteAction();

        AbstractIntervalAction GetRecoveryAction();
    }
}
