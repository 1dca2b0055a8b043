/*
 * Assembles the component set for game 174 by overriding build steps of
 * MultiEngineComponentsBuilder, each of which appends components to the shared _components list.
 * BuildCustomGameConfig loads the per-game config, which the slot parameters, jackpot, landing,
 * random-wild and additional steps all read, so it must run before them. BuildLandingAnimators
 * creates the landing animator array that the regular, scatter and free-spins animation components
 * receive. BuildMegaBigWinComponents creates the jackpot component that the free-spins animation
 * gets. Both of those steps therefore have to run before BuildSpinAnimationComponents, or those
 * components are handed null.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ZALVETIA.Machines.Slot.Preloader;
using ZALVETIA.Machines.Slot.Slot.Slot174;
using ZALVETIA.Machines.Slot.Slot.Slot174.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot174.Config;
using ZALVETIA.Machines.Slot.Slot.Slot174.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot174.RandomWild;
using ZALVETIA.Machines.Slot.Slot.Slot174.ScatterGame;
using ZALVETIA.Machines.Slot.Slot.Slot164;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot174Builder : MultiEngineComponentsBuilder
    {
        /// <summary>
        /// Null until BuildCustomGameConfig runs, and every read of its Jackpot section below would
        /// throw before then.
        /// </summary>
        private Slot174Config _slotConfig;
        /// <summary>
        /// Assigned only inside BuildMegaBigWinComponents and passed on to the free-spins animation
        /// component.
        /// </summary>
        private Slot174JackpotComponent _jackpotComponent;
        /// <summary>
        /// One array instance is referenced by the after-stop delay component, by each spin
        /// animation component and, element by element, by _components.
        /// </summary>
        private BaseLandingAnimationComponent[] _landingAnimators;
        private readonly ISlotConfigManager _slotConfigManager;

        public Slot174Builder(ISlotConfigManager slotConfigManager)
        {
            _slotConfigManager = slotConfigManager;
        }

        /// <summary>
        /// sceneVersion is ignored, so this always returns a portrait V3 preloader built from the
        /// same loading scene resource.
        /// </summary>
        public override AbstractPreloaderControl BuildPreloader(Evtero.Game game, IResourceFactory resourceFactory, ContentSystem.Scenes.SceneVersion sceneVersion)
        {
            return new PortraitPreloaderControlV3(game, resourceFactory.Load<Evtero.Scene.V3.AbstractNode>("loading/scene.object"));
        }

        /// <summary>
        /// Overridden with an empty body, so this step adds no wild activator component for this
        /// game.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {

        }

        protected override void BuildScaleComponent()
        {
            _components.Add(new ScaleComponent(new Evtero.Vector2D(-20, 60)));
        }

        public override void BuildCustomGameConfig(int subGameId)
        {
            _slotConfig = _slotConfigManager.LoadCustomConfig<Slot174Config>(subGameId);
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // The lambda captures this and reads _slotConfig when it is invoked, not when
            // GetSlotParameters is called, so it sees whatever the field holds at that moment.
            return PostConstructionFactory.Create(() => new Slot174SlotParams(_slotConfig));
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new MultiEngine.IconModelComponentWithoutRecreation());
        }

        protected override void BuildSpinSoundModelsComponent()
        {
            _components.Add(new SpinSoundModelsComponent());
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();
            // Reads base.FooterComponent at this point, so the footer must already exist when this
            // step runs; it is appended after everything the base step added.
            _components.Add(new TotalWinAnimationComponent(base.FooterComponent));
        }

        protected override Footer.FooterComponent BuildFooterComponent()
        {
            return new PortraitFooterComponent();
        }

        protected override void BuildSlotCenteringComponent()
        {
            _components.Add(new Slot174SlotCenteringComponent());
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new Slot174RegularSpinAnimationComponent(_landingAnimators, false));
        }

        /// <summary>
        /// Its random wilds, added with its free spins' animation, wraps the spin animations' stops (the bonus stop's too): the
        /// bonus animation goes before it.
        /// </summary>
        protected override void BuildSpinAnimationComponents()
        {
            // Components are appended in exactly this order; the bonus step uses the base
            // implementation because this class does not override it.
            BuildRegularSpinAnimationComponent();
            BuildScatterAnimationComponent();
            BuildBonusSpinAnimationComponent();
            BuildFreeSpinsAnimationComponent();
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            // _jackpotComponent is still null here unless BuildMegaBigWinComponents has already
            // run.
            _components.Add(new Slot174FreeSpinsAnimationComponent(_landingAnimators, _jackpotComponent));
            // The random-wild component is appended right after the free-spins animation, and both
            // its replace rule and the component itself read the same loaded config.
            _components.Add(new Slot174RandomWildComponent(new Slot174IconReplaceRule(_slotConfig), _slotConfig));
        }

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new Slot174ScatterAnimationComponent(_landingAnimators, false));
        }

        protected override void BuildMegaBigWinComponents()
        {
            // The assignment inside Add both stores the jackpot component for
            // BuildFreeSpinsAnimationComponent and appends it in one step.
            _components.Add(_jackpotComponent = new Slot174JackpotComponent(_slotConfig.Jackpot.JackpotProgressiveIds, _slotConfig));
            _components.Add(new MegaWinComponent(null));
            _components.Add(new BigWinComponent(null));
        }

        protected override void BuildLandingAnimators()
        {
            // The scatter icon and both jackpot boost icons get the landed-icon handling with the
            // "anim" and "anticipation" names.
            _components.Add(new LandedIconComponent(new List<int>
            {
                _slotConfig.Jackpot.ScatterIconId,
                _slotConfig.Jackpot.JackpotBoost1xIconId,
                _slotConfig.Jackpot.JackpotBoost2xIconId
            }, "anim", "anticipation"));

            // Both parametric animators share their first two arguments: the first covers only the
            // scatter icon with per-reel array {0,1,1,1,0}, and the second covers both boost icons
            // with all ones.
            _landingAnimators = new BaseLandingAnimationComponent[]
            {
                new ParametricLandingAnimationComponent<ParametricLandingAnimator>(0, false, 3,
                    new[] {0, 1, 1, 1, 0},
                    new[] { _slotConfig.Jackpot.ScatterIconId }),

                new ParametricLandingAnimationComponent<ParametricLandingAnimator>(0, false, 1,
                    new[] {1, 1, 1, 1, 1},
                    new[] { _slotConfig.Jackpot.JackpotBoost1xIconId, _slotConfig.Jackpot.JackpotBoost2xIconId })
            };

            // The delay component receives this same array, wrapped as one group, so it holds the
            // exact animator instances that AddRange appends below.
            _components.Add(
                new AfterStopDelayComponent(new ILandingAnimator[][] {
                    _landingAnimators
                }));
            _components.AddRange(_landingAnimators);
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();

            _components.Add(new Slot174FreeSpinsSelectorComponent());
            // Only the scatter icon id is passed to the draw-order component.
            _components.Add(new MultiEngine.MultiEngineIconsDrawOrderComponent(new List<int>{_slotConfig.Jackpot.ScatterIconId}));

            _components.Add(new AlternativeAutoSpinsSoundComponent("free_spins_fs", "reels_spin"));
            _components.Add(new AdditionalFreeSpinsBgComponent());
            _components.Add(new Slot174JackpotTooltipComponent());
            _components.Add(new Slot164WelcomeSoundComponent());
        }
    }
}
