/*
 * Assembles the component list for the slot that uses JackAndBeanSlotParams by overriding the
 * build steps of the common state machine builder, each step appending to the shared _components
 * list. One params instance, made in the constructor, is both returned by GetSlotParameters and
 * handed to the respin animation component. The respin state machine, the recovery and the
 * animation components are added together in the game logic step. A draw-order component from the
 * Slot102 namespace receives a fixed list of icon ids.
 */
namespace ZALVETIA.Machines.Slot.Factory.Components
{
    using System.Collections.Generic;
    using ZALVETIA.Machines.Managers;
    using ZALVETIA.Machines.Managers.VideoSlot;
    using ZALVETIA.Machines.Slot.ReferenceAnticipators;
    using ZALVETIA.Machines.Slot.RespinsSlot;
    using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.EnvironmentComponents;
    using ZALVETIA.Machines.Slot.Footer;
    using ZALVETIA.Machines.Slot.Slot.Slot100;
    using ZALVETIA.Machines.Slot.SlotCommon;
    using ZALVETIA.Machines.Slot.SlotEventSenders;
    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using Slots.Common;

    public class Slot100Builder : CommonGameStateMachineBuilder
    {
        /// <summary>
        /// Created once per builder, so every component given it shares the same settings.
        /// </summary>
        private readonly JackAndBeanSlotParams _parameters;

        protected override FooterComponent BuildFooterComponent()
        {
            // Uses the footer variant without lines.
            return new FooterWithGameStateMachine<FooterWithoutLines>();
        }

        public override GameFeatureManager BuildFeatureManager(
            int gameSubTypeId,
            StartGameResponse startGame,
            GameSession gameSession)
        {
            // The lambda constructs the bet manager, and the factory also receives the start-game
            // response.
            return PostConstructionFactory.Create<StaticLinesBetManager, StartGameResponse>(
                () => new StaticLinesBetManager(
                    gameSubTypeId,
                    gameSession, EventAggregator),
                startGame);
        }

        public Slot100Builder()
        {
            _parameters = new JackAndBeanSlotParams();
        }

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return _parameters;
        }

        protected override void BuildEventSenders()
        {
            _components.Add(new RespinFooterEventSenderComponent());
            _components.Add(new PopupEventSenderComponent());
        }

        protected override void BuildGameLogicComponent()
        {
            // Added in this order: the respin state machine, then recovery from the end of free
            // spins into respins, then the respin animations built from the shared params.
            _components.Add(new RespinStateMachineComponent());
            _components.Add(new EndFreeSpinToRespinRecoveryComponent());
            _components.Add(new JackAndBeanReSpinsAnimationComponent(_parameters));
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new CustomBonusActionPlanBuilderComponent());
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new GameConfigIconEnumeratorComponent());
        }

        protected override void BuildAnticipatorsActivatorComponent()
        {
            _components.Add(new ReferenceAnticipatorsActivatorComponent());
        }

        protected override void BuildBonusGameComponent()
        {
            _components.Add(new JackAndBeanStartBonusComponent());
        }

        /// <summary>
        /// Empty override, so this slot adds no wild activator component.
        /// </summary>
        protected override void BuildWildActivatorComponent()
        {
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new SymbolIconModelComponent());
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            // Base components come first, and the slot's own sound, sticky icon and draw-order
            // components are appended after them.
            base.BuildExperienceAndEvenSendersComponents();

            _components.Add(new WelcomeSoundComponent());
            _components.Add(new StickyIconComponent());
            // The list contains 16 and 21, the same values as RespinWildId and RespinAnimId in
            // JackAndBeanSlotParams.
            _components.Add(
                new SlotCommon.Slot102.UpperOrderedIconsDrawOrderComponent(
                    new List<int> { 3, 1, 22, 23, 24, 25, 16, 17, 18, 19, 20, 21 }));
        }

        protected override void BuildGameLogicComponentListener()
        {
            // The auto-spin listener receives the footer component held by the base builder.
            _components.Add(new RespinsAutoSpinLogicComponentListener(FooterComponent));
        }

        protected override void BuildSlotCenteringComponent()
        {
            _components.Add(new SlotCenteringComponentLayout());
        }
    }
}
