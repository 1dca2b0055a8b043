/*
 * Asynchronously creates the contest left side interactive panel and its feature switch button in
 * two separate calls.
 */
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Contests.Panels;

namespace ZALVETIA.Common.UI.UserInterface.Contests.MachineLeftSideInteractivePanel.PanelObjects
{
    public interface ILeftSideInteractivePanelUiControlFactory
    {
        Task<LeftSideInteractivePanelUiControl> GetLeftSidePanel();
        Task<LeftSidePanelFeaturesSwitchButton> GetFeatureSwitchButton();
    }
}
