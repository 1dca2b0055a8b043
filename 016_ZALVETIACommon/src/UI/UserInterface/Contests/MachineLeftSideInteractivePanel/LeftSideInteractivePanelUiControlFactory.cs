/*
 * Builds the left-side interactive panel control and its feature switch button by asking one
 * injected control factory to create and initialize each type asynchronously; callers await each
 * result.
 */
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Contests.MachineLeftSideInteractivePanel.PanelObjects;
using ZALVETIA.Common.UI.UserInterface.Contests.Panels;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Contests.MachineLeftSideInteractivePanel
{
    public class LeftSideInteractivePanelUiControlFactory : ILeftSideInteractivePanelUiControlFactory
    {
        /// <summary>
        /// Shared generic factory; both getters delegate to it and differ only in the type
        /// argument.
        /// </summary>
        private readonly IUiControlFactory _controlFactory;

        public LeftSideInteractivePanelUiControlFactory(IUiControlFactory controlFactory)
        {
            _controlFactory = controlFactory;
        }

        /// <summary>
        /// Each call requests a new creation and initialization, so calling twice yields two
        /// controls.
        /// </summary>
        public async Task<LeftSideInteractivePanelUiControl> GetLeftSidePanel()
        {
            return await _controlFactory.CreateAndInitializeAsync<LeftSideInteractivePanelUiControl>();
        }

        public async Task<LeftSidePanelFeaturesSwitchButton> GetFeatureSwitchButton()
        {
            return await _controlFactory.CreateAndInitializeAsync<LeftSidePanelFeaturesSwitchButton>();
        }
    }
}
