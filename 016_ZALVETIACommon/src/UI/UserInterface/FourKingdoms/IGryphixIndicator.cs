/*
 * Gryphix indicator that toggles its button, shows a spin count or an empty count, and exposes a
 * tooltip holder.
 */
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Common.UI.UserInterface.FourKingdoms
{
    public interface IGryphixIndicator
    {
        void SetButtonState(bool isEnabled);

        void SetSpinCount(int count);

        void SetEmptySpinCount();
        ContainerNode GetMiniGameTooltipHolder();
    }
}
