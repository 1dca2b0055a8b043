/*
 * Assembles the component set for the Slot213 machine on top of MultiEngineComponentsBuilder. Each
 * Build override either adds its pieces to the shared _components list or returns a factory
 * object. BuildCustomGameConfig loads Slot213Config into _slotConfig, and later builders read it
 * for engine indexes, scatter ids and feature settings, so it has to run before them.
 * BuildLandingAnimators fills _landingAnimators, and the free-spins, scatter, regular-spin and
 * bonus animation components all receive that same array, so it has to run before those four.
 * Several pieces come from other machines' namespaces, such as Slot199, Slot203, Slot137 and
 * Slot147.
 */
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot213;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ZALVETIA.Machines.Slot.Scatter;
using ZALVETIA.Machines.Slot.Slot.Slot137;
using ZALVETIA.Machines.Slot.Slot.Slot147;
using ZALVETIA.Machines.Slot.Slot.Slot199;
using ZALVETIA.Machines.Slot.Slot.Slot199.Components;
using ZALVETIA.Machines.Slot.Slot.Slot199.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot213;
using ZALVETIA.Machines.Slot.Slot.Slot213.Components;
using ZALVETIA.Machines.Slot.Slot.Slot213.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot213.Models;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ReelsEngine.BaseGame.ReelNetAPI;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot213.AnimationProviders;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot203;
using ZALVETIA.Machines.Slot.Slot.Slot222;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ZALVETIA.Machines.Slot.Components.JackpotTooltip;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builder for Slot213 game component
    /// </summary>
    public class Slot213Builder : MultiEngineComponentsBuilder
    {
        /// <summary>
        /// Config
        /// </summary>
        private Slot213Config _slotConfig;
        /// <summary>
        /// Shared by reference with four animation components. It is null until
        /// BuildLandingAnimators assigns it, and each of those components receives whatever the
        /// field holds when it is built.
        /// </summary>
        private BaseLandingAnimationComponent[] _landingAnimators;

        #region GraphicsSlotParamsFactory

        /// <summary>
        /// Builds GraphicsSlotParams
        /// </summary>
        public override IGraphicsSlotParams GetSlotParameters()
        {
            // The params are handed to PostConstructionFactory as a lambda that creates them,
            // rather than returned from a plain new.
            return PostConstructionFactory.Create<Slot213SlotParams>(() =>
                new Slot213SlotParams());
        }

        #endregion

        /// <summary>
        /// Build components that need specific config's values
        /// </summary>
        /// <param name="subGameId"></param>
        public override void BuildCustomGameConfig(int subGameId)
        {
            // Stores the sub-game's config. Most later builders here dereference _slotConfig, so
            // calling one of them before this would throw a NullReferenceException.
            _slotConfig = GetCustomGameConfig<Slot213Config>(subGameId);
        }

        /// <summary>
        /// Builds ReelsTouchAreaComponent
        /// </summary>
        public override void BuildReelsTouchAreaComponent()
        {
            // Reuses the Slot199 touch-area component unchanged for this machine.
            _components.Add(new Slot199ReelsTouchAreaComponent());
        }

        /// <summary>
        /// Builds ResponseProviderFactory
        /// </summary>
        public override IProviderFactory BuildResponseProviderFactory()
        {
            // The network provider factory gets the same config instance that the view components
            // read.
            return new Game213NetApiProviderFactory(_slotConfig);
        }

        /// <summary>
        /// Builds StartSlotAnimationComponent
        /// </summary>
        protected override void BuildStartSlotAnimationComponent()
        {
            // The start popup is given the animation name "anim" and the scene object path of the
            // start-slot popup.
            _components.Add(new StartSlotPopupComponent("anim", "slot/popups/start-slot/scene.object"));
        }

        /// <summary>
        /// Builds IconEnumerator
        /// </summary>
        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new Slot213IconEnumeratorComponent());
        }

        /// <summary>
        /// Builds Footer
        /// </summary>
        protected override FooterComponent BuildFooterComponent()
        {
            return new Slot213FooterComponent();
        }
        /// <summary>
        /// Besides big and mega win, this step also adds the main Slot213 animation component and
        /// the jackpot component, both ahead of BigWinComponent and MegaWinComponent.
        /// </summary>
        protected override void BuildMegaBigWinComponents()
        {
            // The animation component is wired from several parts: an overlay-icons controller
            // built from a Slot199 icon animation provider and the Regular section of the config,
            // the Slot199 positions provider, a sticky-icons provider built from two state
            // providers, a tornado action provider, and the config itself.
            _components.Add(new Slot213AnimationComponent(
                new Slot213OverlayIconsAnimationController(new Slot199IconsAnimationProvider(new Slot199IconsAnimationNameConvention()), _slotConfig.Regular),
                new Slot199PositionsProvider(_slotConfig),
                new Slot213StickyIconsProvider(new Slot213IconsStateProvider(), new Slot213StickyIconsStateProvider()),
                new Slot213TornadoActionProvider(), _slotConfig));

            _components.Add(new Slot213JackpotComponent(_slotConfig));
            _components.Add(new BigWinComponent());
            _components.Add(new MegaWinComponent());
        }

        /// <summary>
        /// Builds slot additional components
        /// </summary>
        protected override void BuildAdditionalComponents()
        {
            // Rock particles receive the CorrectRockAppearPosition setting from the config,
            // alongside their animation provider and name conventions.
            _components.Add(new Slot213RocksParticleComponent(new Slot213ParticleAnimationProvider(), new ParticleNameConvention(), new Slot213HolderNameConvention(), _slotConfig.CorrectRockAppearPosition));

            _components.Add(new Slot213BagComponent(new Slot213BagController()));
            _components.Add(new Slot213ChangeBetPopupComponent());
            _components.Add(new JackpotTooltipComponent("btn_jackpot"));
            _components.Add(new Slot213DenominationComponent());
            // Takes the builder's FooterComponent property as it stands when this method runs.
            _components.Add(new TotalWinAnimationComponent(FooterComponent));

            // A sound component from Slot137, configured with three sound names.
            _components.Add(new Slot137SoundComponent("free_spins_bg", "reels_spin_1", "respin_background"));

            // Two Slot203 tooltip components are added: this one with the bag button and tooltip
            // names, and the next with its parameterless defaults.
            _components.Add(new Slot203JackpotTooltipComponent("btn_bag_tooltip", "bag_tooltip"));
            _components.Add(new Slot203JackpotTooltipComponent());
            _components.Add(new RandomSlotSoundsComponent());
            // The background component is given four object names, starting with reels_bg.
            _components.Add(new CustomBackgroundComponent("reels_bg", "regular_reels", "fs_reels", "respin"));
        }

        /// <summary>
        /// Builds LineRenderer
        /// </summary>
        protected override void BuildLineRendererComponent()
        {
            _components.Add(new MultiEngineSingleHolderLineRendererComponent());
        }

        /// <summary>
        /// Builds ReelEngine
        /// </summary>
        protected override void BuildReelEngineComponent()
        {
            // Adds two reel engine components: the multi-engine component constructed with true,
            // then the default-engine component pointed at RegularEngineIndex from the config.
            _components.Add(new MultiEngineReelEngineComponent(true));
            _components.Add(new MultiEngineDefaultReelEngineComponent(_slotConfig.RegularEngineIndex));
        }

        /// <summary>
        /// Builds LandingAnimators
        /// </summary>
        protected override void BuildLandingAnimators()
        {
            // Built with the same scatter ids as the landing animator below, plus the names "anim"
            // and "anticipation".
            _components.Add(new LandedIconComponent(_slotConfig.ScatterIconIds, "anim", "anticipation"));
            // A one-element array holding a parametric landing animator on the regular engine. It
            // is constructed with true, 3, a five-entry array of 4s and the scatter icon ids.
            _landingAnimators = new BaseLandingAnimationComponent[]
            {
                new ParametricLandingAnimationComponent<ParametricLandingAnimator>(_slotConfig.RegularEngineIndex, true, 3, new[]
                    {
                        4,4,4,4,4
                    }, _slotConfig.ScatterIconIds)
            };
            // The animators are also registered as components, so the same instances run as
            // components and are handed to the animation components built later.
            _components.AddRange(_landingAnimators);
        }

        /// <summary>
        /// Builds FreeSpinsAnimationComponent
        /// </summary>
        protected override void BuildFreeSpinsAnimationComponent()
        {
            // Receives the shared _landingAnimators array, which is still null here if
            // BuildLandingAnimators has not run yet.
            _components.Add(new Slot213FreeSpinsAnimationComponent(_landingAnimators));
        }

        /// <summary>
        /// Builds ScatterAnimationComponent
        /// </summary>
        protected override void BuildScatterAnimationComponent()
        {
            // Gets the same array instance as the free-spins animation component.
            _components.Add(new Slot213ScatterAnimationComponent(_landingAnimators));
        }

        /// <summary>
        /// Builds RegularSpinAnimationComponent
        /// </summary>
        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new Slot213RegularSpinAnimationComponent(_landingAnimators));
        }
        
        /// <summary>
        /// Builds BonusSpinAnimationComponent
        /// </summary>
        protected override void BuildBonusSpinAnimationComponent()
        {
            _components.Add(new Slot213MultiEngineBonusAnimationComponent(_landingAnimators));
        }

        /// <summary>
        /// Builds WildActivatorComponent
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        /// <summary>
        /// Builds EventSenders
        /// </summary>
        protected override void BuildEventSenders()
        {
            // Adds event senders for the footer and for popups; the popup sender comes from
            // Slot147.
            _components.Add(new FooterEventSenderComponent());
            _components.Add(new Slot147PopupEventSenderComponent());
        }
    }
}
