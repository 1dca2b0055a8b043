/*
 * Assembles a single-slot game's components by overriding the base builder's steps, each of which
 * adds to _components or returns a part. The config read in BuildCustomGameConfig is kept in a
 * field and handed to the jackpot component, so it must be read before BuildAdditionalComponents
 * runs. The denomination panel instance is shared with the jackpot tooltip. The wild landing
 * animators are registered both inside an after-stop delay and as components of their own.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot124.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot125;
using ZALVETIA.Machines.Slot.Slot.Slot125.Config;
using ZALVETIA.Machines.Slot.Slot.Slot125.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot125.Jackpot;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 125 (in the form of 142's builder, its family's; 224's builds on it, with no arguments):
    /// one engine, its start popup, its flying wilds' landing, its jackpot panel of four progressives (the count is
    /// 142's), its denomination panel and jackpot tooltip, and its free spins.
    /// </summary>
    public class Slot125Builder : MultiEngineComponentsBuilder
    {
        /// <summary>
        /// Progressive count passed to the jackpot component.
        /// </summary>
        private const int JackpotsCount = 4;

        /// <summary>
        /// Null until BuildCustomGameConfig runs; BuildAdditionalComponents passes it on as it
        /// stands.
        /// </summary>
        private Slot125Config _slotConfig;
        private BaseLandingAnimationComponent[] _landingAnimators;

        /// <summary>
        /// Left empty without calling base, so no wild activator component is added.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return PostConstructionFactory.Create(() => new Slot125SlotParams());
        }

        public override void BuildCustomGameConfig(int subGameId)
        {
            _slotConfig = GetCustomGameConfig<Slot125Config>(subGameId);
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithTotalWinComponent();
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new IconModelComponentWithoutRecreation());
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotPopupComponent("start", "slot/popups/start-slot/scene.object"));
        }

        protected override void BuildLandingAnimators()
        {
            // Scatter and wild get their landed-icon animations under the two animation names
            // given here.
            _components.Add(new LandedIconComponent(new List<int> { Slot125SlotParams.ScatterIconId, Slot125SlotParams.WildIconId }, "anim", "anticipation"));
            _landingAnimators = new BaseLandingAnimationComponent[]
            {
                new Slot125WildLandingAnimationComponent(0, true, Slot125SlotParams.WildIconId),
            };
            // The array goes in as the one group of a jagged array; the same animators are then
            // added directly on the next line.
            _components.Add(new AfterStopDelayComponent(new[] { _landingAnimators }));
            _components.AddRange(_landingAnimators);
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            // Kept in a local so the tooltip below gets this same instance.
            var denominationPanel = new Slot125DenominationPanelComponent();
            _components.Add(new TotalWinAnimationComponent(FooterComponent));
            _components.Add(new Slot125JackpotComponent(JackpotsCount, _slotConfig));
            _components.Add(denominationPanel);
            _components.Add(new Slot125JackpotTooltipComponent(denominationPanel));
            _components.Add(new Slot125FreeSpinsComponent());
        }
    }
}
