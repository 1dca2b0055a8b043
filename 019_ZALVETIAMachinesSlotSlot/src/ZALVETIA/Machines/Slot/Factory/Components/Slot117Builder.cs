/*
 * Configures one slot game by overriding build steps of CommonGameStateMachineBuilder. Each step
 * either appends components to the inherited _components list or returns a single object: slot
 * parameters, footer or bet manager. The scatter bonus, total win animation and progress bonus are
 * tied to the inherited FooterComponent or EventAggregator. The anticipator, wild-activator and
 * start-animation steps have empty bodies that never call the base, so those steps add nothing.
 * Where the base is called first, its components precede the ones appended here.
 */
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Managers.VideoSlot;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot117;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ReelsEngine;
using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot117Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// Passed, together with _offset, only to the Slot117ScatterBonus constructor.
        /// </summary>
        private readonly int _sectorsCount = 14;
        private readonly int _offset = 13;
        /// <summary>
        /// The same readonly list instance is handed to the scatter bonus through WithIds each time
        /// the additional-component step runs.
        /// </summary>
        private readonly List<int> _miniGameIds = new List<int> { 15, 28, 1 };
        private readonly List<int> _upperDrawOrderIconsIds = new List<int> { 0, 1, 14, 16, 17 };

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new Slot117SlotParams();
        }

        protected override void BuildGameLogicComponent()
        {
            _components.Add(new Slot117GameStateMachineComponent());
        }

        protected override FooterComponent BuildFooterComponent()
        {
            return new FooterWithTotalWinComponent();
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new Slot117IconModelComponent());
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new BaseActionPlanBuilderComponent<Slot117ActionPlanBuilder>());
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
        }

        protected override void BuildWildActivatorComponent()
        {
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, Slots.Common.GameSession gameSession)
        {
            // The bet manager is built inside a lambda that is handed, with the start-game
            // response, to PostConstructionFactory.Create. The factory's result is returned, not
            // the bare constructor output.
            return PostConstructionFactory.Create(() => new StaticLinesBetManager(gameSubTypeId, gameSession, EventAggregator), startGame);
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new GameConfigIconEnumeratorComponent(null));
        }

        protected override void BuildStartSlotAnimationComponent()
        {
        }

        protected override void BuildAdditionalComponents()
        {
            // The base components are added first, so everything appended below comes after them
            // in _components.
            base.BuildAdditionalComponents();
            // The scatter bonus gets the sector count, offset and footer, and is tagged with the
            // mini-game ids before the selector component wraps it.
            _components.Add(new ScatterSelectorComponent(new Slot117ScatterBonus(EventAggregator, _sectorsCount, _offset, FooterComponent).WithIds(_miniGameIds)));
            _components.Add(new TotalWinAnimationComponent(FooterComponent));
            _components.Add(new RandomSlotSoundsComponent(false));
            _components.Add(new AlternativeFreeSpinsBgSoundComponent(new string[] {"reels_spin_0"}));
            _components.Add(new AdditionalFreeSpinsBgComponent());
            _components.Add(new Slot117SubstituteIconComponent());

            // The view is set to skip its animation and is then wrapped by the panel with the ids
            // 12 and 17. The panel and a progress bonus tagged with bonus id 2 go into a component
            // given id 1.
            var progressPanelView = new Slot117ProgressPanelView(EventAggregator).WithSkipAnimation();
            var progressPanel = new Slot117ProgressPanel(progressPanelView, new List<int> { 12, 17 });
            var progressPanelComponent = new Slot117ProgressPanelComponent(progressPanel, new Slot117ProgressBonus(EventAggregator).WithBonusId(2)).WithId(1);

            _components.Add(progressPanelComponent);
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();
            _components.Add(new WelcomeSoundComponent());
            _components.Add(new SlotCommon.Slot102.UpperOrderedIconsDrawOrderComponent(_upperDrawOrderIconsIds));
            // GetSlotParameters builds a new Slot117SlotParams on every call, so the columns and
            // wild icons read here come from a fresh instance.
            var parameters = GetSlotParameters();
            var hideUnderComponent = new Slot117HideUnderExpandedActivatorComponent(parameters.SlotColumns, parameters.WildIcons, null);
            // Configured with the arguments 1 and {1, 2, 3} after construction and before the
            // component joins the list.
            hideUnderComponent.SetWildsOnReels(1, new List<int> { 1, 2, 3 });
            _components.Add(hideUnderComponent);
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new Slot117FooterEventSenderComponent());
            _components.Add(new PopupEventSenderComponent());
        }

        protected override void BuildScaleComponent()
        {
            _components.Add(new ScaleComponent(new Vector2D(-44, -4), new Vector2D(1.11f, 1.11f)));
        }

        protected override void BuildSlotCenteringComponent()
        {
            _components.Add(new SlotCenteringComponentLayout());
        }
    }
}
