using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch
{
    /// <summary>A slot switcher whose switch to a game mode is an action, to stand in an action sequence.</summary>
    public interface IActionSlotSwitcher
    {
        AbstractIntervalAction GetSwitchAction(int mode);
    }
}
