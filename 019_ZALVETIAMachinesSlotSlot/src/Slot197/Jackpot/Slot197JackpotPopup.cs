/*
 * Jackpot popup loaded from a fixed scene path; InitPopup sets the amount through the base Init
 * and then posts a state-machine event that selects which visual is shown.
 */
using ZALVETIA.Machines.Slot.Components.PopupsComponents;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.InnerJackpot;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.Jackpot
{
    internal class Slot197JackpotPopup : InnerJackpotPopup
    {
        private const string Path = "slot/popups/jackpot/scene.object";

        public Slot197JackpotPopup(MachineEnvironment machineEnvironment) : base(machineEnvironment, Path) {}

        /// <summary>
        /// Falls back to "coins" when no state is given; the jackpot component passes "jackpot_"
        /// plus the item id.
        /// </summary>
        public void InitPopup(long totalWin, string state = "coins")
        {
            Init(totalWin);
            SceneObject.PostStateMachineEvent(state);
        }
    }
}
