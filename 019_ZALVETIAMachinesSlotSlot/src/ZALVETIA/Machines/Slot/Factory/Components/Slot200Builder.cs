/*
 * Assembles the component list for a multi-engine slot machine by overriding the base builder's
 * Build hooks. Each hook either appends objects to the inherited _components list or returns one.
 * Several instances are created once and handed to more than one component so that they act on
 * shared state: the view reels processor made in the constructor, the hotspot, re-spin and sticky
 * animators, the model request helper, and the landing animator array. The spin animation hooks
 * read _landingAnimators, which only BuildLandingAnimators assigns, so it must run before them or
 * they receive null.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot129.NonAnticipator;
using ZALVETIA.Machines.Slot.Slot.Slot137;
using ZALVETIA.Machines.Slot.Slot.Slot190.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot200;
using ZALVETIA.Machines.Slot.Slot.Slot200.Monopoly;
using ZALVETIA.Machines.Slot.Slot.Slot200.Quests;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot200Builder : MultiEngineComponentsBuilder
    {
        /// <summary>
        /// Set only in BuildLandingAnimators and read by the regular, bonus and free-spin animation
        /// hooks; it is null until that hook runs.
        /// </summary>
        protected BaseLandingAnimationComponent[] _landingAnimators;
        /// <summary>
        /// Set only in BuildAdditionalComponents, so it is null before that hook runs.
        /// </summary>
        Slot200ModelRequestHelperComponent _requestHelper;
        /// <summary>
        /// One instance is made in the constructor and given to both the game state machine and the
        /// engines switcher, so both work on the same reel processor.
        /// </summary>
        protected ISlot200ViewReelsProcessor _viewReelsProcessor;

        public Slot200Builder()
        {
            _viewReelsProcessor = new Slot200ViewReelsProcessor();
        }

        protected override void BuildWildActivatorComponent()
        {
            //предотвращаем загрузку конфига для активатора вайлда
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // The params object is created inside the lambda that PostConstructionFactory.Create
            // receives, not directly here.
            return PostConstructionFactory.Create(() => new Slot200SlotParams());
        }

        protected override void BuildBonusGameComponent()
        {
            _components.Add(new StubbedProgressiveStateMachineStartBonusComponent(true));
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new Slot200IconModelComponentWithoutRecreation());
        }

        protected override void BuildLineRendererComponent()
        {
            _components.Add(new MultiEngineLineRendererComponent());
        }

        protected override void BuildGameLogicComponentListener()
        {
            _components.Add(new RespinsAutoSpinAnimationComponent(FooterComponent));
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new Slot200RespinMultiEngineGameStateMachineComponent(_viewReelsProcessor, 4));
        }

        public override void BuildReelsTouchAreaComponent()
        {
            _components.Add(new Slot200MultiEngineReelsTouchAreaComponent(0));
        }

        protected override void BuildReelEngineComponent()
        {
            // Base is not called, so these two components, the second constructed with 0, are the
            // whole reel engine step for this slot.
            _components.Add(new MultiEngineReelEngineComponent(true));
            _components.Add(new MultiEngineDefaultReelEngineComponent(0));
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new Slot200FooterComponent();
        }

        protected override void BuildScaleComponent()
        {
            _components.Add(new ScaleComponent(new Evtero.Vector2D(-30, -9), new Evtero.Vector2D(1.08f, 1.08f)));
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new Slot200IconEnumeratorComponent());
        }

        protected override void BuildAdditionalComponents()
        {
            _components.Add(new Slot200IconCorrector());

            // The hotspot, re-spins and sticky animators are kept in locals because components
            // added below take these same instances.
            var hotspotAnimationComponent = new Slot200HotspotAnimationComponent();
            _components.Add(hotspotAnimationComponent);
            var slot200ReSpinsAnimationComponent = new Slot200ReSpinsAnimationComponent();
            _components.Add(slot200ReSpinsAnimationComponent);
            var animationComponent = new Slot200StikyIconAnimatorComponent();
            _components.Add(animationComponent);

            // Shares the sticky icon animator with the engines switcher, before it: the re-spins' end waits for the wilds it sticks.
            _components.Add(new Slot200StickyIconComponent(animationComponent));
            // Receives four shared objects: the re-spin, hotspot and sticky animators added above,
            // and the view reels processor from the constructor.
            _components.Add(new Slot200EnginesSwitcher(slot200ReSpinsAnimationComponent, hotspotAnimationComponent, animationComponent, _viewReelsProcessor));
            _components.Add(new MultiEngineStickyIconsDrawOrderComponent(new List<int>(), new[] { 16 }));

            BuildMegaBigWinComponents();
            _components.Add(new TotalWinAnimationComponent(FooterComponent));

            _components.Add(new Slot137SoundComponent("free_spins_bg", "reels_spin_1", "respin_background"));
            _components.Add(new RandomSlotSoundsComponent(false));
            _components.Add(new WelcomeSoundComponent());

            // Gets the same hotspot animator that the engines switcher holds.
            var hotspotLogicComponent = new HotspotLogicComponent(hotspotAnimationComponent, 13);
            _components.Add(hotspotLogicComponent);

            // The assignment inside Add stores the helper in the field and registers it in one
            // step. The monopoly control and the info popup below take this same helper.
            _components.Add(_requestHelper = new Slot200ModelRequestHelperComponent());
            _components.Add(new Slot200MonopolyControlComponent(_requestHelper));


            // The quest animation is built first because the quests logic takes it in its
            // constructor. It is also added to the list ahead of the logic.
            var questsVisualizationComponent = new Slot200QuestAnimationComponent(new ValueAnimatorFactory());
            var questsProcessingComponent = new Slot200QuestsLogicComponent(questsVisualizationComponent);
            _components.Add(questsVisualizationComponent);
            _components.Add(questsProcessingComponent);
            _components.Add(new Slot200InfoPopupComponent(_requestHelper));
            _components.Add(new MonopolyStarterComponent());
        }

        protected override void BuildExtraWinComponents()
        {
        	_components.Add(new Slot200JackpotComponent(1, new Slot200JackpotConfig()));

            _components.Add(new ExtraWinsComponents.RateUsComponent());
            _components.Add(new ExtraWinsComponents.LevelUpComponent());
            _components.Add(new ExtraWinsComponents.FreeDoubleXpComponent());
        }

        protected override void BuildLandingAnimators()
        {
            // The icon list mixes named constants with the bare indexes 4, 5 and 13, and all of
            // them share the "anim" and "anticipation" strings.
            _components.Add(new LandedIconComponent(new List<int>
            {
                Slot200Constants.BonusGameIconIndex,
                Slot200Constants.RespinsIconsIndex1,
                Slot200Constants.MonopolyIconIndex,
                Slot200Constants.RespinsIconsIndex2, 4, 5, 13
            }, "anim", "anticipation"));


            // Two conditional landing animators of one type, differing in their first list ({0}
            // versus Slot200Constants.RespinsEngines) and in the icon index they check.
            _landingAnimators = new BaseLandingAnimationComponent[]
            {
                new BaseLandingAnimationComponent<Slot200ConditionalLandingAnimator>(new List<int>
                {
                    0
                }, false, Slot200Constants.BonusGameIconIndex),
                new BaseLandingAnimationComponent<Slot200ConditionalLandingAnimator>(Slot200Constants.RespinsEngines, false, Slot200Constants.RespinIconIndex)
            };

            // AfterStopDelayComponent gets a one-element jagged array wrapping this same array,
            // while AddRange also registers each animator as a component of its own.
            _components.Add(new AfterStopDelayComponent(new[] {_landingAnimators}));
            _components.AddRange(_landingAnimators);
        }


        protected override void BuildExperienceComponent()
        {
            _components.Add(new RespinExperienceComponent());
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new SlotEventSenders.FooterEventSenderComponent());
            _components.Add(new SlotEventSenders.PopupEventSenderComponent());
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            // The local only aliases the field. The bonus and free-spin hooks below pass this same
            // array reference, so all of them and AfterStopDelayComponent see the same animator
            // objects.
            var animator = _landingAnimators;
            _components.Add(new Slot190RegularSpinAnimationComponent(animator));
        }

        protected override void BuildBonusSpinAnimationComponent()
        {
            var animator = _landingAnimators;
            _components.Add(new NonAnticipatorBonusAnimationComponent(animator));
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            var animator = _landingAnimators;
            _components.Add(new Slot200RespinFreeSpinAnimationComponent(animator));
        }
    }
}
