using Evtero.Scene.V3;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot125.Popups
{
    /// <summary>
    /// 125's bet selection popup on a scene its creator names (178's second popup is its only user): the V3
    /// popup's bets, pay tables and animations on the scene loaded from that path.
    /// </summary>
    internal class Slot125BetSelectionPopup : Slot125BetSelectionPopupV3
    {
        public Slot125BetSelectionPopup(MachineEnvironment machineEnvironment, string scenePath)
            : base(machineEnvironment.ResourceFactory.Load<ControlNode>(scenePath))
        {
        }
    }
}
