using System.Linq;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot124.Jackpot
{
    /// <summary>
    /// The denomination panel of machine 125's family, as its jackpot tooltip reads it: the mega jackpot is played for
    /// at the start's last denomination (the highest bet id of its denomination feature) and above; a start without
    /// denominations plays it at every bet.
    /// </summary>
    public class Slot125DenominationPanelComponent : SlotComponent
    {
        public bool IsMegaJackpotActive()
        {
            var denominations = MachineEnvironment.ResponseWrapper.REStartGameResponse.SpinResponse.GetDenominationFeature();
            return denominations.Count == 0 ||
                   MachineEnvironment.BetManager.FeatureValue >= MachineEnvironment.BetManager.GetBetValue(denominations.Last());
        }
    }
}
