/*
 * Assembles the components for slot 162 on the multi-engine builder. It swaps in a portrait footer
 * and preloader, a game-specific provider factory, slot params, an icon enumerator and several
 * Slot153 parts, then appends jackpot, free-spin, bonus and popup components. Two fields carry
 * state between build steps. BuildCustomGameConfig must run before BuildAdditionalComponents so
 * the jackpot parts get the loaded config. BuildLandingAnimators must run before the regular and
 * bonus spin animation steps, which share the animator array it creates.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.NWays;
using ZALVETIA.Machines.Slot.MultiEngine.StateMachine;
using ZALVETIA.Machines.Slot.Preloader;
using ZALVETIA.Machines.Slot.Slot.Slot153;
using ZALVETIA.Machines.Slot.Slot.Slot153.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot162;
using ZALVETIA.Machines.Slot.Slot.Slot162.Jackpot;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.Slot162;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using Evtero;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Machines;
using ContentSystem.Scenes;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot162Builder : MultiEngineComponentsBuilder
    {
        /// <summary>
        /// Created in BuildLandingAnimators and handed to the regular spin and bonus animation
        /// components; it stays null until that method runs, so calling those builders earlier
        /// would pass null.
        /// </summary>
        private ParametricLandingAnimationComponent<ParametricLandingAnimator>[] _regularSpinsLandingAnimators;
        /// <summary>
        /// Loaded per sub-game in BuildCustomGameConfig and passed to both jackpot components in
        /// BuildAdditionalComponents.
        /// </summary>
        private Slot162CustomConfig _customConfig;

        /// <summary>
        /// Empty override: this slot adds no wild activator component and skips whatever the base
        /// version would add.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }
        
        protected override void BuildScaleComponent() {
            _components.Add(new ScaleComponent(new Vector2D(-230.0f, 150.0f)));
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return PostConstructionFactory.Create<Slot162SlotParams>(() => new Slot162SlotParams());
        }

        public override void BuildCustomGameConfig(int subGameId)
        {
            _customConfig = GetCustomGameConfig<Slot162CustomConfig>(subGameId);
        }
        
        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new Slot162IconEnumeratorComponent());
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new PortraitFooterComponent();
        }

        public override AbstractPreloaderControl BuildPreloader(Game game, IResourceFactory resourceFactory, SceneVersion sceneVersion)
        {
            return new PortraitPreloaderControl(game, resourceFactory.Load<Evtero.Scene.V2.SceneObject>("loading/scene.object"));
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new IconModelComponentWithoutRecreation());
        }

        protected override void BuildBonusGameComponent()
        {
            _components.Add(new Slot153StartBonusComponent());
        }
        
        protected override void BuildSlotCenteringComponent()
        {
            _components.Add(new Slot153SlotCenteringComponent());
        }
        
        protected override void BuildRegularSpinAnimationComponent()
        {
            // Passes the field that BuildLandingAnimators filled; the bonus animation step below
            // receives the same array.
            _components.Add(new Slot162RegularSpinAnimationComponent(_regularSpinsLandingAnimators));
        }

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new MultiEngineNWaysScatterAnimationComponent());
        }

        protected override void BuildBonusSpinAnimationComponent()
        {
            _components.Add(new Slot162BonusAnimationComponent(_regularSpinsLandingAnimators));
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new MultiEngineNWaysFreeSpinAnimationComponent());
        }

        public override IProviderFactory BuildResponseProviderFactory()
        {
            return new Game162ProviderFactory();
        }

        protected override void BuildLandingAnimators()
        {
            int[] anticipationIcons = {0};
            _components.Add(new LandedIconComponent(anticipationIcons, "anim", "anticipation"));

            // One animator instance, kept in the field so the same object reaches the delay
            // component, the component list and both spin animation components.
            _regularSpinsLandingAnimators = new []
            {
                new ParametricLandingAnimationComponent<ParametricLandingAnimator>(0, false, 3, new []{0, 1, 1, 1, 0}, new int[1])
            };
            // The delay component gets a one-element array whose only entry is the animator array
            // itself, not a copy of its items.
            _components.Add(new AfterStopDelayComponent(new [] { _regularSpinsLandingAnimators }));
            _components.AddRange(_regularSpinsLandingAnimators);
        }
        
        protected override void BuildEventSenders()
        {
            _components.Add(new FooterEventSenderComponent());
            _components.Add(new Slot153PopupEventSenderComponent());
        }
        
        protected override void BuildAdditionalComponents()
        {
            // Base additional components come first; the slot 162 parts below are appended after
            // them in the order listed.
            base.BuildAdditionalComponents();

            _components.Add(new Slot162FreeSpinsComponent());
            _components.Add(new Slot162BonusComponent());
            _components.Add(new TotalWinAnimationComponent(FooterComponent));
            _components.Add(new Slot162JackpotComponent(5, _customConfig));
            _components.Add(new Slot162JackpotTooltipComponent(_customConfig));
            _components.Add(new AlternativeFreeSpinsBgSoundComponent());
            _components.Add(new AdditionalFreeSpinsBgComponent());
            _components.Add(new Slot162IntermediatePopupComponent());
        }
    }
}
