using System.Threading.Tasks;
using Evtero.Scene.V3;

namespace Slots.Common.UpgradeButton
{
    /// <summary>
    /// What the lobby hands an opened machine for its footer's upgrade button. The program holds
    /// no upgrade button (only its tooltip's base), so the footer's holders stay empty.
    /// </summary>
    public class UpgradeButtonUiControllerCreator : IUpgradeButtonUiControllerCreator
    {
        public Task InitializeAsync(int subGameId, ControlNode collectiblesHolder, ControlNode upgradeBtnInfoTooltipHolder)
        {
            return Task.CompletedTask;
        }
    }
}
