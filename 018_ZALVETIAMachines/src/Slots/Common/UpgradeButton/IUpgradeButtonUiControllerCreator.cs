using System.Threading.Tasks;
using Evtero.Scene.V3;

namespace Slots.Common.UpgradeButton
{
    /// <summary>
    /// Puts the lobby's upgrade button and its info tooltip into a machine's footer, into the holders the footer
    /// gives; the lobby that opens the machine hands it in.
    /// </summary>
    public interface IUpgradeButtonUiControllerCreator
    {
        Task InitializeAsync(int subGameId, ControlNode collectiblesHolder, ControlNode upgradeBtnInfoTooltipHolder);
    }
}
