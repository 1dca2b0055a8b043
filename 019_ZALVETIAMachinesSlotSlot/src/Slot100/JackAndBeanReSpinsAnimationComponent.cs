/*
 * Wires the respin animations into the respins state machine. Initialize builds the builder with
 * its context, feature animation and parser, registers it through SetAnimation and subscribes to
 * five transitions. The two transitions into a new spin request clear leftover wilds through the
 * builder. The three respin transitions send a PopupIsOpened message. Unsubscribe removes exactly
 * the handlers Initialize added.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot100
{
    using static ZALVETIA.Machines.Slot.Events.SlotEvents;
    using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
    using ZALVETIA.Machines.Slot.RespinsSlot;
    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using Slots.Common;

    internal class JackAndBeanReSpinsAnimationComponent : RespinsAnimationComponent
    {
        private readonly JackAndBeanSlotParams _parameters;
        /// <summary>
        /// Null until Initialize runs, so the transition handlers rely on Initialize having been
        /// called first.
        /// </summary>
        private JackAndBeanReSpinsAnimationBuilder _builder;

        public JackAndBeanReSpinsAnimationComponent(JackAndBeanSlotParams parameters)
        {
            _parameters = parameters;
        }

        public override void Initialize()
        {
            // The same params instance goes to the builder, the feature animation and the parser,
            // so all three read the same icon ids.
            _builder = new JackAndBeanReSpinsAnimationBuilder(
                LoadContext.GameEnvironment.GetActionPlanBuilder<BaseActionPlanBuilder>(),
                new RespinsAnimationContext(LoadContext),
                new JackAndBeanReSpinFeatureAnimation(LoadContext.Scene, _parameters),
                new JackAndBeanFeatureResponsParser(
                    _parameters,
                    LoadContext.GameEnvironment.ReelConfig),
                _parameters);
            SetAnimation(_builder);

            // Both request transitions share one handler that clears wilds left from earlier
            // respins.
            _stateMachine.IdleToMakeRequest.Triggered += ToMakeRequestOnTriggered;
            _stateMachine.FreeSpinToMakeRequest.Triggered += ToMakeRequestOnTriggered;
            // Transitions that enter, continue or end respins all announce a popup as opened.
            _stateMachine.StopToRespins.Triggered += ToBusySpin;
            _stateMachine.MakeRequestToStopRespins.Triggered += ToBusySpin;
            _stateMachine.MakeRequestToEndRespins.Triggered += ToBusySpin;
        }

        private void ToBusySpin(Evtero.Events.Event e)
        {
            // The returned result is not awaited, so the handler does not wait for delivery.
            MachineEnvironment.EventAggregator.SendMessageAsync(new PopupIsOpened());
        }

        private void ToMakeRequestOnTriggered(Evtero.Events.Event e)
        {
            _builder.StopReSpinAnimation();
        }

        public override void Unsubscribe()
        {
            // Without this check, reading the transitions of a null state machine would throw a
            // NullReferenceException.
            if (_stateMachine != null)
            {
                _stateMachine.IdleToMakeRequest.Triggered -= ToMakeRequestOnTriggered;
                _stateMachine.FreeSpinToMakeRequest.Triggered -= ToMakeRequestOnTriggered;
                _stateMachine.StopToRespins.Triggered -= ToBusySpin;
                _stateMachine.MakeRequestToStopRespins.Triggered -= ToBusySpin;
                _stateMachine.MakeRequestToEndRespins.Triggered -= ToBusySpin;
            }
        }
    }
}
