using ContentSystem.Scenes;
using System.Linq;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot101;
using ZALVETIA.Machines.Slot.Slot.Slot101.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot101.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot101.MysteryWilds;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.Slot102;
using ZALVETIA.Machines.Slot.SlotEventSenders;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 101 from its own parts (in the form of 120's builder, which reuses them with its own sounds and
    /// draw order): its four-row parameters and icon enumerator, its wild and stacked wild activators, mystery wilds,
    /// jackpot panel and icon, free spins' background, anticipation, spin plans and footer sender; its super symbols are
    /// drawn over the other icons.
    /// </summary>
    public class Slot101Builder : CommonGameStateMachineBuilder
    {
        /// <summary>Set by GetSlotParameters; the draw order and stacked wild components read the same instance.</summary>
        private Slot101SlotParams _parameters;

        /// <summary>Its wild and stacked wild activators read the older scenes (V2).</summary>
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return _parameters = new Slot101SlotParams { SceneVersion = SceneVersion.V2 };
        }

        protected override void BuildWildActivatorComponent()
        {
            _components.Add(new Slot101WildActivatorComponent());
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new SymbolIconModelComponent());
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();
            _components.Add(new UpperOrderedIconsDrawOrderComponent(_parameters.SuperSymbols.Select(x => x.ComplexIndex).ToList()));
            _components.Add(new Slot101FreeSpinsBgComponent());
            _components.Add(new Slot101CrabWildsComponent());
            _components.Add(new Slot101WhaleWildsComponent());
            _components.Add(new Slot101JackpotIconComponent());
            _components.Add(new Slot101JackpotPanelComponent());
            _components.Add(new Slot101StackedWildActivatorComponent(_parameters, new Slot101StackedWildActivator()));
            _components.Add(new TotalWinAnimationComponent(FooterComponent));
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new BaseActionPlanBuilderComponent<Slot101ActionPlanBuilder>());
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new Slot101FooterComponent());
            _components.Add(new PopupEventSenderComponent());
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            base.BuildAnticipatorsActivatorComponent();
            _components.Add(new Slot101AnticipationActivatorComponent());
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithTotalWinComponent();
        }
    }
}
