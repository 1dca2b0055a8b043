/*
 * Builds the component list for this multi-engine slot on top of the Slot118 mini-slot parts.
 * Several build steps fill fields that later steps read, so the calls must come in a set order:
 * BuildCustomGameConfig before any step that reads _customGameConfig, BuildReelEngineComponent
 * before BuildAdditionalComponents, BuildAdditionalComponents before the spin animation steps and
 * BuildFeatureManager, and BuildLandingAnimators before the scatter and spin animation steps. One
 * Slot118GameZoneManager instance is passed to the footer, sounds, game logic, event senders,
 * extra-win and animation components, and is itself added to the list.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.InnerTickableJackpot;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot118;
using ZALVETIA.Machines.Slot.Slot.Slot118.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot132;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.Slot118;
using ZALVETIA.Machines.Slot.CheatArea;
using ZALVETIA.Machines.Slot.MultiEngine;
using Evtero;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot132Builder : MultiEngineComponentsBuilder
    {
        /// <summary>
        /// Created with the builder and never reassigned, so every component that takes it shares
        /// the same instance.
        /// </summary>
        private readonly Slot118GameZoneManager _gameZoneManager = new Slot118GameZoneManager();

        private Slot118Config _customGameConfig;
        /// <summary>
        /// Set in BuildReelEngineComponent, then added to the list in BuildAdditionalComponents; if
        /// that order is reversed, null is added.
        /// </summary>
        private Slot132MiniSlotAnimator _miniSlotAnimator;
        /// <summary>
        /// Filled by BuildLandingAnimators; the scatter and spin animation components store this
        /// reference when they are built, so they get null if they are built first.
        /// </summary>
        private BaseLandingAnimationComponent[] _landingAnimators;

        private InnerTickableJackpotPanelComponent _jpPanelComponent;
        /// <summary>
        /// Created in BuildAdditionalComponents; BuildFeatureManager and both spin animation steps
        /// read it, so they throw or receive null if they run before it.
        /// </summary>
        private Slot118MiniSlotWinManager _miniSlotWinManager;
        private Slot118ReelEngineComponent _slot118ReelEngineComponent;
        private Slot118MiniSlotsSwitcher _miniSlotSwitcher;

        public override
            IGraphicsSlotParams GetSlotParameters()
        {
            return PostConstructionFactory.Create<Slot132SlotParams>();
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new StartSlotPopupComponent("anim", "slot/popups/start-slot/scene.object"));
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            // One paytable instance is shared by the mini-slot switcher and the win manager, so
            // both read the same multipliers from the start-game response; both fields must
            // already be set here or a NullReferenceException follows.
            var dynamicPaytable = new Slot118DynamicPaytableComponent(startGame, Slot118Constants.PaytableMultipliersIndexes);
            _miniSlotSwitcher.MiniSlotPaytable = dynamicPaytable;
            _miniSlotWinManager.DynamicPaytable = dynamicPaytable;
            return base.BuildFeatureManager(gameSubTypeId, startGame, gameSession);
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new Slot132FooterComponent(_gameZoneManager);
        }

        public override void BuildReelsTouchAreaComponent()
        {            
            _components.Add(new MultiEngineReelsTouchAreaComponent(0));
        }

        protected override void BuildLandingAnimators()
        {
            // The landed-icon component and the single landing animator take the same icon list
            // from the custom config, so changing the config changes both together.
            _components.Add(new LandedIconComponent(_customGameConfig.MixedLandingAnimationIcons.ToList(), "anim", "anticipation"));
            _landingAnimators = new BaseLandingAnimationComponent[]
            {
                new BaseLandingAnimationComponent<Slot132LandingAnimator>(new List<int> { 0 }, false, _customGameConfig.MixedLandingAnimationIcons)
            };
            // The same array is given to the after-stop delay, added to the component list, and
            // later passed to the animation components, so all of them see the same animator
            // instances.
            _components.Add(new AfterStopDelayComponent(new ILandingAnimator[][] { _landingAnimators }));
            _components.AddRange(_landingAnimators);
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            // The cast succeeds only if the footer built by BuildFooterComponent is a
            // Slot118FooterComponent; otherwise it throws InvalidCastException. The integer array
            // is passed through as given, and _jpPanelComponent must already exist from
            // BuildReelEngineComponent.
            _miniSlotWinManager = new Slot118MiniSlotWinManager(_jpPanelComponent, (Slot118FooterComponent) FooterComponent, new[] { 18, 26, 34, 44, 54 });
            _components.Add(_miniSlotAnimator);
            _components.Add(new Slot132FreeSpinsBgSoundComponent());
            _components.Add(new Slot132ReelSoundModelComponent(_customGameConfig, _gameZoneManager));
            _components.Add(new RandomSlotSoundsComponent(false));
            _components.Add(new Slot118TotalWinAnimationComponent(FooterComponent, _gameZoneManager));
            _components.Add(_jpPanelComponent);
            _components.Add(_miniSlotWinManager);
            _components.Add(_miniSlotSwitcher);
            // The zone manager is added last, after every component that was given a reference to
            // it.
            _components.Add(_gameZoneManager);
        }

        protected override void BuildScaleComponent()
        {
            _components.Add(new ScaleComponent(new Vector2D(0, 45)));
        }

        protected override void BuildGameLogicComponentListener()
        {
            _components.Add(new Slot118GameStateMachineLogicComponentListener(FooterComponent, _gameZoneManager));
        }

        protected override void BuildReelEngineComponent()
        {
            // Creates the jackpot panel, animator and switcher here rather than in their own build
            // steps because the reel engine component needs the switcher at construction; the
            // panel and animator are added to the list later, in BuildAdditionalComponents.
            _jpPanelComponent = new InnerTickableJackpotPanelComponent(new [] {"totalTxt0", "totalTxt1", "totalTxt2", "totalTxt3", "totalTxt4"});
            _miniSlotAnimator = new Slot132MiniSlotAnimator();
            _miniSlotSwitcher = new Slot118MiniSlotsSwitcher(_jpPanelComponent, _miniSlotAnimator);
            _slot118ReelEngineComponent = new Slot118ReelEngineComponent(_miniSlotSwitcher, new Slot132LogoAnticipationHelper(), _gameZoneManager);
            _components.Add(_slot118ReelEngineComponent);
        }

        /// <summary>
        /// Left empty, so this slot adds no wild activator component.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new Slot118IconEnumeratorComponent());
        }

        public override void BuildCustomGameConfig(int subGameId)
        {
            // Must run before BuildLandingAnimators and the animation and sound steps, which
            // dereference _customGameConfig.
            _customGameConfig = GetCustomGameConfig<Slot118Config>(subGameId);
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new IconModelComponentWithoutRecreation());
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new Slot132GameStateMachineComponent(_gameZoneManager));
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new Slot118FooterEventSenderComponent(_gameZoneManager));
            _components.Add(new SlotEventSenders.PopupEventSenderComponent());
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // The experience component is added to the list ahead of the footer and popup event
            // senders.
            BuildExperienceComponent();
            BuildEventSenders();
        }

        protected override void BuildExperienceComponent()
        {
            _components.Add(new RespinExperienceComponent());
        }

        protected override void BuildMegaBigWinComponents()
        {
            _components.Add(new Slot132CustomExtraWinComponent(_gameZoneManager));
        }

        protected override void BuildScatterAnimationComponent()
        {
            _components.Add(new Slot132ScatterAnimationComponent(_customGameConfig, _landingAnimators));
        }

        protected override void BuildRegularSpinAnimationComponent()
        {
            _components.Add(new Slot132RegularSpinAnimationComponent(_customGameConfig, _miniSlotAnimator, _miniSlotWinManager, _gameZoneManager, _landingAnimators));
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new Slot132FreeSpinsAnimationComponent(_customGameConfig, _miniSlotAnimator, _miniSlotWinManager, _gameZoneManager, _landingAnimators));
        }
    }
}
