/*
 * Configures the component set for a multi-engine slot with fast-cash reels, random wilds and a
 * jackpot. BuildCustomGameConfig loads a Slot196Config into _slotConfig, and
 * BuildAdditionalComponents passes it to the fast-cash, random-wild and jackpot components. The
 * config therefore has to be loaded before that step. BuildLandingAnimators creates two scatter
 * landing animators that the regular, bonus, scatter and free-spins animation components all
 * share, so it must run before those four steps. The wild activator and start-slot animation steps
 * add nothing.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Managers.VideoSlot;
using ZALVETIA.Machines.Services;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot119.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot142.LandingAnimators;
using ZALVETIA.Machines.Slot.Slot.Slot155;
using ZALVETIA.Machines.Slot.Slot.Slot196;
using ZALVETIA.Machines.Slot.Slot.Slot196.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot196.FastCash;
using ZALVETIA.Machines.Slot.Slot.Slot196.RandomWild;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.Slot196;
using ZALVETIA.Machines.Slot.SoundsComponents;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot196Builder : MultiEngineComponentsBuilder
    {
        /// <summary>
        /// Null until BuildCustomGameConfig runs; three components read it in
        /// BuildAdditionalComponents.
        /// </summary>
        private Slot196Config _slotConfig;

        /// <summary>
        /// One array shared by four animation components; it is null until the landing step fills
        /// it.
        /// </summary>
        private BaseLandingAnimationComponent[] _landingAnimators;

        protected override void BuildWildActivatorComponent()
        {
        }

        /// <summary>
        /// The slot params take no shared state here, unlike the reel components.
        /// </summary>
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return PostConstructionFactory.Create(
                    () => new Slot196SlotParams()
                );
        }

        public override void BuildCustomGameConfig(int subGameId)
        {
            _slotConfig = GetCustomGameConfig<Slot196Config>(subGameId);
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithTotalWinComponent();
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new IconModelComponentWithoutRecreation());
        }

        protected override void BuildReelEngineComponent()
        {
            // Two reel engine components are registered: the qualified multi-engine one, created
            // with true, followed by the default one.
            _components.Add(new Shared.Slot.MultiEngine.MultiEngineReelEngineComponent(true));
            _components.Add(new MultiEngineDefaultReelEngineComponent());
        }

        protected override void BuildBonusGameComponent()
        {
            // The bonus game step adds a progressive state-machine start bonus component instead
            // of the base behaviour.
            _components.Add(new ProgressiveStateMachineStartBonusComponent());
        }

        /// <summary>
        /// Left empty, so no start-slot animation component is added.
        /// </summary>
        protected override void BuildStartSlotAnimationComponent()
        {
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new Slot196RegularSpinAnimationComponent(_landingAnimators));
        }

        protected override void BuildBonusSpinAnimationComponent()
        {
            // The bonus, scatter and free-spins steps reuse the Slot142 animation classes, fed
            // with this slot's animators.
            _components.Add(new Slot.Slot142.Animations.Slot142BonusAnimationComponent(_landingAnimators));
        }

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new Slot.Slot142.Animations.Slot142ScatterAnimationComponent(_landingAnimators));
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new Slot.Slot142.Animations.Slot142FreeSpinsAnimationComponent(_landingAnimators));
        }

        protected override void BuildLandingAnimators()
        {
            // Icon ids 0 and 1 both get landing and anticipation animations.
            var iconIdsForLandingAnimations = new List<int> { 0, 1 };

            _components.Add(new LandedIconComponent(iconIdsForLandingAnimations, "anim", "anticipation"));

            // There is one scatter landing animator per icon id; they differ only in the last
            // argument, 0 and 1.
            _landingAnimators = new BaseLandingAnimationComponent[]
            {
                new BaseLandingAnimationComponent<Slot142ScatterLandingAnimator>(0, false, 0),
                new BaseLandingAnimationComponent<Slot142ScatterLandingAnimator>(0, false, 1),
            };

            // The delay component receives the animators as a single group, and the same instances
            // are added to the list too.
            _components.Add(new AfterStopDelayComponent(new ILandingAnimator[][] { _landingAnimators }));
            _components.AddRange(_landingAnimators);
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();

            _components.Add(new TotalWinAnimationComponent(FooterComponent));
            _components.Add(new Slot196FastCashReelComponent(_slotConfig));
            _components.Add(new Slot196RandomWildComponent(_slotConfig));
            // The jackpot component receives the constant 4 together with the loaded config.
            _components.Add(new Slot196JackpotComponent(4, _slotConfig));
            _components.Add(new AdditionalFreeSpinsBgComponent());
            // Switches between "free_spins_fs" and "reels_spin" as the auto-spin sound.
            _components.Add(new AlternativeAutoSpinsSoundComponent("free_spins_fs", "reels_spin"));
            _components.Add(new Slot155JackpotTooltipComponent());
            _components.Add(new WelcomeSoundComponent());
            _components.Add(new RandomSlotSoundsComponent(false));
        }
    }
}
