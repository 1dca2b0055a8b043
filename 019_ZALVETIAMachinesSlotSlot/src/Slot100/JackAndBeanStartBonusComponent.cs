/*
 * Supplies the start parameters for the bonus minigame, building a new object on each call. The
 * starting round comes from the spin result's chosen room, and the line count and bet come from
 * the feature manager. The scene version and footer flag come from the machine's slot params,
 * along with the restore and clear-screen flags.
 */
using ZALVETIA.Machines.Slot.Components;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot100
{
    internal class JackAndBeanStartBonusComponent : StateMachineStartBonusComponent
    {
        protected override MinigameStartParams GetStartParams(bool isRestored, int bonusId = -1)
        {
            return new MinigameStartParams
            {
                IsRestored = isRestored,
                ClearScreen = _isClearScreen,
                StartRound = SpinResult.bonusChoosenRoom,
                LinesCount = _gameFeatureManager.LinesCount,
                Bet = _gameFeatureManager.Feature,
                SceneVersion = MachineEnvironment.SlotParams.SceneVersion,
                ShowFooter = MachineEnvironment.SlotParams.ShowFooterInMiniGame
            };
        }

        public JackAndBeanStartBonusComponent() : base(true)
        {
        }
    }
}
