/*
 * Assembles the component list for a multi-engine slot whose settings come from a per-sub-game
 * Slot153Config. BuildCustomGameConfig loads that config into _slotConfig, and most other build
 * methods read it, so it must be loaded before they run. BuildLandingAnimators creates two
 * animator arrays. The same array instances are added to the component list and handed to the
 * bonus, scatter, regular-spin, free-spins and after-stop-delay components. Each Build method
 * appends to the inherited _components list, and the base builder decides the order in which they
 * are called.
 */
using System.Collections.Generic;
using System.Linq;
using ContentSystem.Scenes;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.JackpotTooltip;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.StateMachine;
using ZALVETIA.Machines.Slot.Preloader;
using ZALVETIA.Machines.Slot.Slot.Slot119;
using ZALVETIA.Machines.Slot.Slot.Slot125;
using ZALVETIA.Machines.Slot.Slot.Slot137;
using ZALVETIA.Machines.Slot.Slot.Slot143;
using ZALVETIA.Machines.Slot.Slot.Slot147.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot153;
using ZALVETIA.Machines.Slot.Slot.Slot153.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot153.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot153.LandingAnimators;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.Slot153;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using Evtero;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot153Builder : MultiEngineComponentsBuilder
    {
        /// <summary>
        /// Null until BuildCustomGameConfig runs. It is read by the icon enumerator, animation,
        /// landing, jackpot and additional component builders, and by the lambda in
        /// GetSlotParameters.
        /// </summary>
        private Slot153Config _slotConfig;
        private readonly ISlotConfigManager _slotConfigManager;
        /// <summary>
        /// Set by BuildLandingAnimators. The bonus, scatter and regular-spin animation components
        /// receive whatever this field holds when they are built, so they get the animators only if
        /// BuildLandingAnimators has already run.
        /// </summary>
        private BaseLandingAnimationComponent[] _regularSpinsLandingAnimators;
        /// <summary>
        /// Set by BuildLandingAnimators and passed to the free-spins animation component and to
        /// AfterStopDelayComponent.
        /// </summary>
        private BaseLandingAnimationComponent[] _freeSpinsLandingAnimators;

        public Slot153Builder(ISlotConfigManager slotConfigManager)
        {
            _slotConfigManager = slotConfigManager;
        }

        public override AbstractPreloaderControl BuildPreloader(Game game, IResourceFactory resourceFactory, SceneVersion sceneVersion)
        {
            // The sceneVersion argument is not used, so the portrait preloader is always built
            // from the loading/scene.object resource.
            return  new PortraitPreloaderControl(game, resourceFactory.Load<Evtero.Scene.V2.SceneObject>("loading/scene.object"));
        }

        /// <summary>
        /// Empty override: this builder adds no wild activator component and does not call the base
        /// version.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {

        }

        protected override void BuildScaleComponent()
        {
            _components.Add(new ScaleComponent(new Vector2D(0f, 50f)));
        }

        public override void BuildCustomGameConfig(int subGameId)
        {
            // Loads the config for the given sub-game id. Later build calls and the slot
            // parameters read this instance through _slotConfig.
            _slotConfig = _slotConfigManager.LoadCustomConfig<Slot153Config>(subGameId);
        }        

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // The lambda reads _slotConfig each time it is invoked rather than copying it here, so
            // the config must be loaded by the time the factory calls it.
            return PostConstructionFactory.Create(() => new Slot.Slot153.Slot153SlotParams(_slotConfig));
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new IconModelComponentWithoutRecreation());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new Slot119IconEnumeratorComponent(_slotConfig.RegularSpinFakeIcons, _slotConfig.FreeSpinsFakeIcons, _slotConfig.FreeSpinsWildIconId));
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new Slot119ReelEngineComponent());
        }

        protected override void BuildSpinSoundModelsComponent()
        {
            _components.Add(new SpinSoundModelsComponent());
        }

        protected override void BuildBonusGameComponent()
        {
            _components.Add(new Slot153StartBonusComponent());
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // The base senders are added first. The total-win animation follows and is bound to
            // the footer exposed by the inherited FooterComponent property.
            base.BuildExperienceAndEvenSendersComponents();
            _components.Add(new TotalWinAnimationComponent(FooterComponent));
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new PortraitFooterComponent();
        }

        protected override void BuildSlotCenteringComponent()
        {
            _components.Add(new Slot153SlotCenteringComponent());
        }

        protected override void BuildBonusSpinAnimationComponent()
        {
            // The bonus, scatter and regular-spin animation components all share one regular-spin
            // animator array, so a change to that array affects all three.
            _components.Add(new Slot153BonusAnimationComponent(_slotConfig, _regularSpinsLandingAnimators));
        }

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new Slot153ScatterAnimationComponent(_slotConfig, _regularSpinsLandingAnimators));
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new Slot153RegularSpinAnimationComponent(_slotConfig, _regularSpinsLandingAnimators));
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new Slot153FreeSpinsAnimationComponent(_slotConfig, _freeSpinsLandingAnimators));
        }

        protected override void BuildLandingAnimators()
        {
            // Collects the icon ids handed to LandedIconComponent with the "anticipation" name:
            // the scatter id, the free-spins progressive icon id, and then every bonus-game cash
            // icon from the config.
            var activateScatterIcons = new List<int>
            {
                _slotConfig.ScatterIconId,
                _slotConfig.FreeSpinsProgressiveIconId
            };

            activateScatterIcons.AddRange(_slotConfig.BonusGameCashIcons);

            _components.Add(new LandedIconComponent(activateScatterIcons, new[] { "anticipation" }));

            // There are two regular-spin animators. The parametric one is tied to the configured
            // scatter id, and the Slot153 one takes the whole config.
            _regularSpinsLandingAnimators = new BaseLandingAnimationComponent[]
            {
                new ParametricLandingAnimationComponent<ParametricLandingAnimator>(0, false, 3, new[] { 0, 1, 1, 1, 0 }, _slotConfig.ScatterIconId),
                new Slot153LandingAnimationComponent(0, false, _slotConfig)
            };

            // The single free-spins animator gets the list 1 to 8 from Enumerable.Range(1, 8), a
            // flag set to true, and the free-spins progressive icon id.
            _freeSpinsLandingAnimators = new BaseLandingAnimationComponent[]
            {
                new BaseLandingAnimationComponent<Slot153FreeSpinsLandingAnimator>(Enumerable.Range(1, 8).ToList(), true, _slotConfig.FreeSpinsProgressiveIconId)
            };

            // The delay component is added before the animators it was given. The same array
            // instances are then appended, so they are also registered as components in their own
            // right.
            _components.Add(new AfterStopDelayComponent(_regularSpinsLandingAnimators, _freeSpinsLandingAnimators));
            _components.AddRange(_regularSpinsLandingAnimators);
            _components.AddRange(_freeSpinsLandingAnimators);
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new FooterEventSenderComponent());
            _components.Add(new Slot153PopupEventSenderComponent());
        }

        public override IProviderFactory BuildResponseProviderFactory()
        {
            return new Game119NetAPIProviderFactory();
        }

        protected override void BuildMegaBigWinComponents()
        {            
            _components.Add(new Slot147JackpotComponent(3, _slotConfig));
            _components.Add(new MegaWinComponent());
            _components.Add(new BigWinComponent());
        }

        protected override void BuildAdditionalComponents()
        {
            // Base additional components are added first, then the Slot153-specific ones in the
            // order shown.
            base.BuildAdditionalComponents();
            // The progressive component takes its pass order, real and fake icon ids, fly delay
            // and step size from the config, so no values are hard-coded here.
            _components.Add(new Slot153ProgressiveComponent(
                                _slotConfig.FreeSpinsSlotsPassOrder,
                                _slotConfig.FreeSpinsProgressiveIconId,
                                _slotConfig.FreeSpinsProgressiveIconFakeId,
                                _slotConfig.ProgressiveIconFlyDelay,
                                _slotConfig.ProgressStepSize));
            // The draw-order list holds the configured scatter id followed by the literal 2.
            _components.Add(new MultiEngineIconsDrawOrderComponent(new List<int>
                                                                       {
                                                                           _slotConfig.ScatterIconId,
                                                                           2
                                                                       }));

            _components.Add(new JackpotTooltipComponent("btn_jackpot"));
            // Enumerable.Range(1, 8).ToArray() yields {1, 2, 3, 4, 5, 6, 7, 8}, the same range the
            // free-spins landing animator receives.
            _components.Add(new Slot137IconsCashComponent(new Slot137IconsValueProvider(), _slotConfig.BonusGameCashIcons, Enumerable.Range(1, 8).ToArray()));
        }        
    }
}
