using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.Common;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Switcher
{
    /// <summary>
    /// Shows the machine's jackpot panel of the name given (its root node, as the panels' nodes' config names it) and
    /// hides the others; the animated form also plays the shown root's show state (an invented name: no file names it).
    /// </summary>
    public class ActiveJackpotPanelController : IActiveJackpotPanelController
    {
        private const string ShowState = "show";
        private readonly IJackpotPanelNodesCommonStructureConfig _nodes;
        private readonly ISlotSceneProvider _sceneProvider;

        public ActiveJackpotPanelController(IJackpotPanelNodesCommonStructureConfig nodes, ISlotSceneProvider sceneProvider)
        {
            _nodes = nodes;
            _sceneProvider = sceneProvider;
        }

        public void EnablePanel(string panelName)
        {
            EnableStaticPanel(panelName);
            if (_nodes.Panels != null && _nodes.Panels.TryGetValue(panelName, out var panel))
                (_sceneProvider.SlotScene?.FindById<AbstractNode>(panel.RootJackpotPanel) as ControlNode)?.PostStateMachineEvent(ShowState);
        }

        public void EnableStaticPanel(string panelName)
        {
            if (_nodes.Panels == null)
                return;
            foreach (var panel in _nodes.Panels)
            {
                var root = _sceneProvider.SlotScene?.FindById<AbstractNode>(panel.Value.RootJackpotPanel);
                if (root != null)
                    root.Visible = panel.Key == panelName;
            }
        }
    }
}
