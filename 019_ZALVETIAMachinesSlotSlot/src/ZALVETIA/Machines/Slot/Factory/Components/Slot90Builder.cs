using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot90;
using ZALVETIA.Machines.Slot.Slot.Slot90.ResponseProviders;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 90 from its classes: six reels of seven rows with tall icons on its own reel engine and
    /// enumerator (the free spins roll the regular strips), its footer, action plan and spin responses, and the
    /// wilds that grow over its short reels.
    /// </summary>
    public class Slot90Builder : CommonGameStateMachineBuilder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new MermaidFantasySlotParams();
        }

        public override IProviderFactory BuildResponseProviderFactory()
        {
            return new MermaidFantastyResponseFactory();
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new MermaidFantasyFooterComponent();
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new MermaidFantasyEnumeratorComponent());
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new ReelEngineComponent<MermaidFantasyReelEngine>());
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new MermaidFantasyActionPlanBuilderComponent());
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            _components.Add(new MermaidFantasyWildsAnimationComponent());
        }
    }
}
