/*
 * Assembles one slot game by filling the inherited _components list with respin, character,
 * scatter-bonus, sticky-icon and sound components, and supplies its footer, slot parameters and
 * bet manager. GetSlotParameters builds one RobinHoodReelParams object and the slot parameters
 * that wrap it, and keeps both in fields. The game-logic, icon-enumerator, reel-engine and
 * action-plan steps then hand those same instances to their components. The fields are set nowhere
 * else, so GetSlotParameters has to run before those build steps or they pass null. Components sit
 * in _components in the order the Build methods add them.
 */
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Managers.VideoSlot;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.RespinsSlot;
using ZALVETIA.Machines.Slot.Scatter;
using ZALVETIA.Machines.Slot.Slot.Slot106;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.Slot102;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using System.Collections.Generic;
using ContentSystem.Scenes;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot106Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// Passed, together with _sectorsCount, only to the RobinHoodScatterBonus constructor in
        /// BuildAdditionalComponents.
        /// </summary>
        private readonly int _offset = 144;
        private readonly int _sectorsCount = 10;

        private RobinHoodSlotParams _slotParameters;
        private RobinHoodReelParams _reelParameters;

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithTotalWinComponent();
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            // Reel parameters are kept in a field because four later build steps pass this very
            // object on. Each call builds new objects and overwrites both fields, so components
            // built after a second call would hold different instances than earlier ones.
            _reelParameters = new RobinHoodReelParams
            {
                Characters = new List<int>() { 3, 4, 5, 6 },
                RespinnedReels = new List<int>() { 3, 4, 5 },
                WildId = 2,
                BonusId = 1
            };

            

            // The slot parameters wrap the reel parameters just built, and the icon enumerator
            // later receives both of these objects.
            _slotParameters = new RobinHoodSlotParams(_reelParameters)
            {
                // Its parts look their scenes up in the older form (V2 scene objects).
                SceneVersion = SceneVersion.V2,
                SlotRows = 6,
                SlotColumns = 6,
                SuperSymbols = new List<Symbol>() { new Symbol(1, 2, 1) },
                LowIcons = new List<int> { 10, 11, 12, 13 },
                WildIcons = new List<IconDescr>() { new IconDescr(2, 1) }
            };

            return _slotParameters;
        }

       
        protected override void BuildEventSenders()
        {
            _components.Add(new RespinFooterEventSenderComponent());
            _components.Add(new PopupEventSenderComponent());
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new RespinStateMachineComponent());
            _components.Add(new RobinHoodRespinsAnimationComponent(_reelParameters));
            _components.Add(new UpperOrderedIconsDrawOrderComponent(new List<int>(){ 1, 121, 16, 17, 18, 19, 20 }));
        }

        /// <summary>
        /// Empty override: this builder adds no component at the wild-activator step.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new RobinHoodIconEnumeratorComponent(_reelParameters, _slotParameters));
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new RobinHoodCharacterProviderComponent(_reelParameters));
            _components.Add(new ReelEngineComponent<RobinHoodReelEngine>());
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new RobinHoodActionPlanBuilderComponent(_reelParameters));
        }

        protected override void BuildAdditionalComponents()
        {
            // The base components are added first, so everything added below follows them in
            // _components.
            base.BuildAdditionalComponents();
            // The bonus id given here is 1, the same value as BonusId in the reel parameters.
            _components.Add(new FreeSpinsOrMinigameScatterComponent(new RobinHoodScatterBonus(this.EventAggregator, _sectorsCount, _offset).WithBonusId(1)));
            _components.Add(new StickyIconComponent());
            _components.Add(new RhombusSlotTouchHookComponent());
            _components.Add(new RespinsFreeSpinsBgSoundComponent("play", "stop", new [] { "fs_bg_sound" }));


            _components.Add(new RandomSlotSoundsComponent());
            _components.Add(new TotalWinAnimationComponent(this.FooterComponent));
        }

        protected override void BuildStartSlotAnimationComponent()
        {
             _components.Add(new StartSlotPopupComponent("start", "popups/start_slot.object"));
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new SymbolIconModelComponent());
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new AnticipatorsActivatorComponent());
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            // The lambda captures gameSubTypeId, gameSession and EventAggregator, and startGame is
            // handed to PostConstructionFactory alongside it rather than to the constructor.
            return PostConstructionFactory.Create<StaticLinesBetManager, StartGameResponse>(() => new StaticLinesBetManager(gameSubTypeId, gameSession, EventAggregator), startGame);
        }

        protected override void BuildGameLogicComponentListener()
        {
            _components.Add(new RespinsAutoSpinLogicComponentListener(FooterComponent));
        }
    }
}
