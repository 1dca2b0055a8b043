using System.Collections.Generic;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Utils;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data.Panel;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.Common;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Controller
{
    /// <summary>
    /// A machine's jackpot panel in its slot scene (the panels' nodes' "Default" layout, else their "BaseGame" one, as 408, 409,
    /// 417, 424 and 450 name it): each jackpot that the machine works out gets its amount in its element, the text node the
    /// layout's pattern names with the jackpot's name.
    /// </summary>
    public class JackpotPanelController : IJackpotPanelController
    {
        private const string DefaultPanel = "Default";
        private const string BaseGamePanel = "BaseGame";
        private readonly IJackpotPanelDataProvider _dataProvider;
        private readonly IJackpotPanelNodesCommonStructureConfig _nodes;
        private readonly IEnumerable<IJackpotElementDataCalculator> _calculators;
        private readonly ISlotSceneProvider _sceneProvider;

        public JackpotPanelController(IJackpotPanelDataProvider dataProvider, IJackpotPanelNodesCommonStructureConfig nodes,
            IEnumerable<IJackpotElementDataCalculator> calculators, ISlotSceneProvider sceneProvider)
        {
            _dataProvider = dataProvider;
            _nodes = nodes;
            _calculators = calculators;
            _sceneProvider = sceneProvider;
        }

        public void Update()
        {
            if (_nodes.Panels == null || !(_nodes.Panels.TryGetValue(DefaultPanel, out var panel) || _nodes.Panels.TryGetValue(BaseGamePanel, out panel)))
            {
                return;
            }

            var root = _sceneProvider.SlotScene?.FindById<AbstractNode>(panel.RootJackpotPanel);
            foreach (var calculator in _calculators)
            {
                var text = root?.FindById<AbstractTextRendererNode>(string.Format(panel.JackpotElementPattern, calculator.Type.Value()));
                if (text != null)
                {
                    text.TextRenderer.Text = _dataProvider.GetDataForType(calculator.Type).Amount.ToCommaSeparatedString();
                }
            }
        }
    }
}
