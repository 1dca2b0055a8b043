using System.Collections.Generic;
using ContentSystem.Scenes;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Footer;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot111;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builder for machine 111 (registered by the builders' module): its footer and spin
    /// listener, its expanding wilds (the footer held busy until a wild has expanded), its action plan with a random
    /// voice before the win lines, and its start answer's provider.
    /// </summary>
    public class Slot111Builder : CommonComponentsBuilder
    {
        /// <summary>The wild icon (invented: no file names 111's; 2 as the machines beside it take it).</summary>
        private const int WildIconId = 2;

        private RandomVoiceComponent _randomVoiceComponent;

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // The older scenes (V2): its wilds play in a scene object's holder.
            return new Slot111GraphicsSlotParams
            {
                WildIcons = new List<IconDescr> { new IconDescr(WildIconId, 1) },
                SceneVersion = SceneVersion.V2
            };
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new Slot111FooterComponent();
        }

        protected override void BuildGameLogicComponentListener()
        {
            _components.Add(new Slot111SpinGameLogicComponentListener(FooterComponent));
        }

        /// <summary>Two wilds a reel on every reel, as the default wild activator takes them.</summary>
        protected override void BuildWildActivatorComponent()
        {
            var parameters = GetSlotParameters();
            _components.Add(new Slot111WildActivatorComponent(parameters.SlotColumns, parameters.WildIcons, 2, null, FooterComponent));
        }

        /// <summary>Runs before BuildActionPlanBuilderComponent, which hands the voice to the action plan.</summary>
        protected override void BuildExperienceAndEvenSendersComponents()
        {
            _components.Add(_randomVoiceComponent = new RandomVoiceComponent(7));
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new Slot111ActionPlanBuilderComponent(_randomVoiceComponent));
        }

        public override IProviderFactory BuildResponseProviderFactory()
        {
            return new Game111NetAPIProviderFactory();
        }
    }
}
