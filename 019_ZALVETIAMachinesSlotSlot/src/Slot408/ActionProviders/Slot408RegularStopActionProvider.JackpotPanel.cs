using Evtero.Actions;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot408.ActionProviders
{
    /// <summary>
    /// The social jackpot panel's anticipation in the stop (the part of the provider that its stop calls and no file
    /// held): it starts as the anticipation reel begins to stop where the machine's jackpot anticipation condition holds,
    /// and ends after each reel's stop.
    /// </summary>
    public partial class Slot408RegularStopActionProvider
    {
        private AbstractIntervalAction GetJackpotPanelAnticipationAction(int reelIndex)
        {
            return new FuncIntervalAction(() =>
            {
                if (reelIndex == AnticipationReelIndex && _isJackpotAnticipation.IsSatisfied())
                {
                    _socialJackpotController.Enable();
                }
            }, true);
        }

        private AbstractIntervalAction StopJackpotPanelAnticipationAction()
        {
            return new FuncIntervalAction(() => _socialJackpotController.Disable(), true);
        }
    }
}
