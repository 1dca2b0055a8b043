using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Utils;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Controller;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data.Panel;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.Common;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Controller
{
    /// <summary>
    /// A machine's jackpot panels in its slot scene (each layout of the panels' nodes: "Default" or "BaseGame", and the others
    /// that 409, 414 and 421 name for their re-spins, free spins or wheel): each jackpot that the machine works out gets its
    /// amount in its element in each of them, the text node the layout's pattern names with the jackpot's name. An item whose update behaviour is Independent or
    /// OnJackpotDataModelUpdate is also shown again on its own, once the panel is shown, on the frame pulse, as its amount changes (the average bet
    /// 421's and 450's workers keep after they tell the bet changed, 421's bet provider's average bet in its free spins).
    /// </summary>
    public class JackpotPanelController : IJackpotPanelController, IDisposable
    {
        private readonly IJackpotPanelDataProvider _dataProvider;
        private readonly IJackpotPanelNodesCommonStructureConfig _nodes;
        private readonly IEnumerable<IJackpotElementDataCalculator> _calculators;
        private readonly ISlotSceneProvider _sceneProvider;
        private readonly IFramePulse _framePulse;
        private readonly HashSet<NamedJackpot> _ownUpdates;
        private readonly Dictionary<NamedJackpot, long> _shown = new Dictionary<NamedJackpot, long>();
        private bool _pulsing;

        public JackpotPanelController(IJackpotPanelDataProvider dataProvider, IJackpotPanelNodesCommonStructureConfig nodes,
            IEnumerable<IJackpotElementDataCalculator> calculators, ISlotSceneProvider sceneProvider, IEnumerable<JackpotPanelItemBehavior> items,
            IFramePulse framePulse)
        {
            _dataProvider = dataProvider;
            _nodes = nodes;
            _calculators = calculators;
            _sceneProvider = sceneProvider;
            _framePulse = framePulse;
            _ownUpdates = new HashSet<NamedJackpot>(items.Where(item => item.UpdateBehavior != JackpotUpdateBehavior.Default).Select(item => item.Type));
        }

        public void Update()
        {
            Show(_calculators);
            if (_ownUpdates.Count > 0 && !_pulsing)
            {
                _pulsing = true;
                _framePulse.FramePulsate += OnFramePulsate;
            }
        }

        public void Dispose() => _framePulse.FramePulsate -= OnFramePulsate;

        private void OnFramePulsate(float frameTime) =>
            Show(_calculators.Where(c => _ownUpdates.Contains(c.Type) && _shown.TryGetValue(c.Type, out var shown) && shown != _dataProvider.GetDataForType(c.Type).Amount));

        private void Show(IEnumerable<IJackpotElementDataCalculator> calculators)
        {
            var shown = calculators.ToList();
            foreach (var panel in _nodes.Panels?.Values ?? Enumerable.Empty<JackpotPanelStructureSubConfig>())
            {
                var root = _sceneProvider.SlotScene?.FindById<AbstractNode>(panel.RootJackpotPanel);
                foreach (var calculator in shown)
                {
                    var text = root?.FindById<AbstractTextRendererNode>(string.Format(panel.JackpotElementPattern, calculator.Type.Value()));
                    if (text != null)
                    {
                        _shown[calculator.Type] = _dataProvider.GetDataForType(calculator.Type).Amount;
                        text.TextRenderer.Text = _shown[calculator.Type].ToCommaSeparatedString();
                    }
                }
            }
        }
    }
}
