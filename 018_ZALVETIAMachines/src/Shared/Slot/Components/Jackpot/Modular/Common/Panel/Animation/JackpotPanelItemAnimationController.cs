using System.Linq;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Utils;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.Common;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Animation
{
    /// <summary>
    /// Plays a jackpot's item of the machine's jackpot panel (the panels' nodes' "Default" layout, else their "BaseGame" one, as
    /// 408, 409, 417, 424 and 450 name it; the element its pattern names with the jackpot's name): its win state for a won
    /// jackpot's id (the machine's type-to-id mapping), or a state
    /// of that name, and its text. The states' names are invented (no file names them); an item the scene lacks plays nothing.
    /// </summary>
    public class JackpotPanelItemAnimationController
    {
        private const string DefaultPanel = "Default";
        private const string BaseGamePanel = "BaseGame";
        private const string WinState = "win";

        private readonly IJackpotPanelNodesCommonStructureConfig _nodes;
        private readonly IJackpotTypeToIdMappingConfig _typeToIdMapping;
        private readonly ISlotSceneProvider _sceneProvider;

        public JackpotPanelItemAnimationController(IJackpotPanelNodesCommonStructureConfig nodes, IJackpotTypeToIdMappingConfig typeToIdMapping,
            ISlotSceneProvider sceneProvider)
        {
            _nodes = nodes;
            _typeToIdMapping = typeToIdMapping;
            _sceneProvider = sceneProvider;
        }

        public void Anim(int jackpotId)
        {
            var jackpot = _typeToIdMapping.TypeToIdMapping.Where(p => p.Value == jackpotId).Select(p => (NamedJackpot?)p.Key).FirstOrDefault();
            if (jackpot != null)
                Play(jackpot.Value, WinState);
        }

        public void Play(NamedJackpot jackpot, string state) => Find<ControlNode>(jackpot)?.PostStateMachineEvent(state);

        /// <summary>The text of the jackpot's item (a social jackpot's pool or won amount).</summary>
        public void SetText(NamedJackpot jackpot, string text)
        {
            var node = Find<AbstractTextRendererNode>(jackpot);
            if (node != null)
                node.TextRenderer.Text = text;
        }

        private T Find<T>(NamedJackpot jackpot) where T : AbstractNode
        {
            if (_nodes.Panels == null || !(_nodes.Panels.TryGetValue(DefaultPanel, out var panel) || _nodes.Panels.TryGetValue(BaseGamePanel, out panel)))
                return null;
            var root = _sceneProvider.SlotScene?.FindById<AbstractNode>(panel.RootJackpotPanel);
            return root?.FindById<T>(string.Format(panel.JackpotElementPattern, jackpot.Value()));
        }
    }
}
