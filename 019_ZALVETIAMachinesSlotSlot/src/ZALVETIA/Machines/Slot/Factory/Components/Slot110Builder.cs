/*
 * Assembles a slot game with a state-machine footer without lines, Elvis-named icon model, action
 * plan and start popup, and a progress panel that starts a bonus. Icons come from the game config
 * through a ShiftIconsConfigReelsPreparer, and bets go through a StaticLinesBetManager.
 * BuildExperienceAndEvenSendersComponents keeps the base components and appends its own after
 * them.
 */
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Managers.VideoSlot;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot110;
using ZALVETIA.Machines.Slot.Slot.Slot110.ProgressPanel;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot110Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// Empty override: this builder adds no wild activator.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        protected override FooterComponent BuildFooterComponent()
        {
            //The win panel on the footer needs to create the state machine before it can be used....

            return new FooterWithGameStateMachine<FooterWithoutLines>();
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new ElvisIconModelComponent());
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new ElvisActionPlanBuilderComponent());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new GameConfigIconEnumeratorComponent(new ShiftIconsConfigReelsPreparer()));
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new FooterEventSenderComponent());
            _components.Add(new NoAdditionalPopupEventSenderComponent());
        }

        protected override void BuildStartSlotAnimationComponent()
        {
            _components.Add(new ElvisStartSlotPopupComponent());
        }

        public override GameFeatureManager BuildFeatureManager(int gameSubTypeId, StartGameResponse startGame, GameSession gameSession)
        {
            // The lambda captures the sub-type id, session and event aggregator; startGame goes to
            // PostConstructionFactory, not to the constructor.
            return PostConstructionFactory.Create<StaticLinesBetManager, StartGameResponse>(() => new StaticLinesBetManager(gameSubTypeId, gameSession, EventAggregator), startGame);
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // Base components come first; the draw-order, max-lines, progress-panel and sound
            // components follow in that order.
            base.BuildExperienceAndEvenSendersComponents();
            _components.Add(new DefaultIconsDrawOrderComponent());
            _components.Add(new ElvisMaxLinesManagerComponent());
            // The progress panel follows icon 13 and starts the bonus with id 2. The component gets
            // id 1, and view animations may be skipped.
            _components.Add(new ElvisProgressPanelComponent(
                new ProgressPanel(new ElvisProgressPanelView(this.EventAggregator).WithSkipAnimation(),  new System.Collections.Generic.List<int>() { 13 }),
                new ElvisProgressBonus(this.EventAggregator).WithBonusId(2))
                .WithId(1));
            _components.Add(new RandomSlotSoundsComponent());
        }
    }
}
