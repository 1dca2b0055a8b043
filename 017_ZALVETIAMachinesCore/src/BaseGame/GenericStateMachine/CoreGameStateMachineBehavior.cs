/*
 * Defines the regular spin flow of the game state machine for one response type. ConfigureStates
 * registers the named states, and two of them, MakeRequest and Stop, are built as concrete
 * instances that receive the machine. ConfigureTransitions wires edges between those names, and
 * each edge is built by a lambda that passes the builder's argument and the shared ResponseHolder
 * held by the base class. Play runs from InitGame into recovery, Scatter, BeginFreeSpins or Idle;
 * Idle and FreeSpin lead to MakeRequest, which leads to Stop, and Stop fans out to the outcome
 * states, which return to Idle, FreeSpin or one another. States are matched by string, so every
 * name used in a From or as a target must be spelled exactly as it is registered.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.States;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Fsm;
using SpinResponse = ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse;

namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine
{
    /// <summary>
    /// Generic over the response type, so each state and transition it creates is closed over the
    /// same TResponse as the holder it is given.
    /// </summary>
    public class CoreGameStateMachineBehavior<TResponse> : StateMachineBehaviorBase<TResponse>
        where TResponse : SpinResponse
    {
        /// <summary>
        /// Used only by the MakeRequest state, which receives it when that state is built in
        /// ConfigureStates.
        /// </summary>
        private readonly ISpinRequestor<TResponse> _requestor;

        /// <summary>
        /// Reported as Regular. The other behaviors in this folder list Regular, or ExtraWin, which
        /// itself lists Regular, among their required behaviors, so they build on the states added
        /// here.
        /// </summary>
        public override StateMachineBehavior BehaviorType => StateMachineBehavior.Regular;

        public CoreGameStateMachineBehavior(ISpinRequestor<TResponse> requestor, ResponseHolder<TResponse> responseHolder)
            : base(responseHolder)
        {
            _requestor = requestor;
        }

        protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
        {
            yield return StateMachineBehavior.Regular;
        }

        /// <summary>
        /// stm is the machine that owns the states. Only the two concrete states need it here,
        /// while AddResponseState builds each of the rest from a name alone.
        /// </summary>
        protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, ExclusiveState stm)
        {
            builder.AddResponseState("Bonus");
            builder.AddResponseState("BonusRecovery");
            builder.AddResponseState("FreeSpin");
            builder.AddResponseState("FreeSpinRecovery");
            builder.AddResponseState("Idle");
            builder.AddResponseState("InitGame");
            // MakeRequest is the only state given the requestor. Stop is first reached only from
            // MakeRequest, because ImmediatelyStop, the other way into Stop, is itself entered
            // only from Stop.
            builder.AddState(new MakeRequest<TResponse>(stm, _requestor, ResponseHolder, "MakeRequest"));
            builder.AddResponseState("RegularSpin");
            // Stop gets the same holder that MakeRequest was given, so the transitions leaving
            // Stop work on the same response holder.
            builder.AddState(new StopState<TResponse>(stm, "Stop", ResponseHolder));
            builder.AddResponseState("ImmediatelyStop");
            builder.AddResponseState("BeginFreeSpins");
            builder.AddResponseState("EndOfFreeSpins");
            builder.AddResponseState("Scatter");
        }

        /// <summary>
        /// Each MakeTransitionTo call names the target state and supplies a factory. The factory
        /// receives the builder's t and closes over ResponseHolder, so every transition below
        /// shares one holder.
        /// </summary>
        protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
        {
            builder.From("Bonus")
               .MakeTransitionTo<BonusToFreeSpin<TResponse>>("FreeSpin",
                    t => new BonusToFreeSpin<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<BonusToBeginFreeSpin<TResponse>>("BeginFreeSpins",
                    t => new BonusToBeginFreeSpin<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<BonusToEndFreeSpin<TResponse>>("EndOfFreeSpins",
                    t => new BonusToEndFreeSpin<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<BonusToRegularSpin<TResponse>>("RegularSpin",
                    t => new BonusToRegularSpin<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<BonusToScatter<TResponse>>("Scatter",
                    t => new BonusToScatter<TResponse>(t, ResponseHolder));

            // BonusRecovery and FreeSpinRecovery are entered only from InitGame. From there they
            // lead back into the normal Bonus or FreeSpin flow, and BonusRecovery can also return
            // to InitGame.
            builder.From("BonusRecovery")
               .MakeTransitionTo<BonusRecoveryToBonus<TResponse>>("Bonus",
                    t => new BonusRecoveryToBonus<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<BonusRecoveryToInit<TResponse>>("InitGame",
                    t => new BonusRecoveryToInit<TResponse>(t, ResponseHolder));

            // FreeSpinToMakeRequest and IdleToMakeRequest are built from t alone, without the
            // holder. These two edges are the only ways into MakeRequest.
            builder.From("FreeSpin")
               .MakeTransitionTo<FreeSpinToMakeRequest>("MakeRequest",
                    t => new FreeSpinToMakeRequest(t));

            builder.From("FreeSpinRecovery")
               .MakeTransitionTo<FreeSpinRecoveryToFreeSpin<TResponse>>("FreeSpin",
                    t => new FreeSpinRecoveryToFreeSpin<TResponse>(t, ResponseHolder));

            builder.From("Idle")
               .MakeTransitionTo<IdleToMakeRequest>("MakeRequest",
                    t => new IdleToMakeRequest(t));

            builder.From("InitGame")
               .MakeTransitionTo<InitToBonusRecovery<TResponse>>("BonusRecovery",
                    t => new InitToBonusRecovery<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<InitToFreeSpinRecovery<TResponse>>("FreeSpinRecovery",
                    t => new InitToFreeSpinRecovery<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<InitToBeginFreeSpin<TResponse>>("BeginFreeSpins",
                    t => new InitToBeginFreeSpin<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<InitToScatter<TResponse>>("Scatter",
                    t => new InitToScatter<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<InitToIdle<TResponse>>("Idle",
                    t => new InitToIdle<TResponse>(t, ResponseHolder));

            // All five edges end at Stop and differ only in transition type, so which one is taken
            // is settled inside those types, not by the target name.
            builder.From("MakeRequest")
               .MakeTransitionTo<MakeRequestToStopBeginFreeSpin<TResponse>>("Stop",
                    t => new MakeRequestToStopBeginFreeSpin<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<MakeRequestToStopBonus<TResponse>>("Stop",
                    t => new MakeRequestToStopBonus<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<MakeRequestToStopFreeSpin<TResponse>>("Stop",
                    t => new MakeRequestToStopFreeSpin<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<MakeRequestToStopRegularSpin<TResponse>>("Stop",
                    t => new MakeRequestToStopRegularSpin<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<MakeRequestToStopScatter<TResponse>>("Stop",
                    t => new MakeRequestToStopScatter<TResponse>(t, ResponseHolder));

            builder.From("RegularSpin")
               .MakeTransitionTo<RegularSpinToIdle<TResponse>>("Idle",
                    t => new RegularSpinToIdle<TResponse>(t, ResponseHolder));

            // Stop is the main branch point, with seven outgoing edges. One of them leads to
            // ImmediatelyStop, whose only exit loops back to Stop.
            builder.From("Stop")
               .MakeTransitionTo<StopToEndFreeSpin<TResponse>>("EndOfFreeSpins",
                    t => new StopToEndFreeSpin<TResponse>(t, ResponseHolder, null))
               .MakeTransitionTo<StopToImmediatelyStop<TResponse>>("ImmediatelyStop",
                    t => new StopToImmediatelyStop<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<StopToBeginFreeSpin<TResponse>>("BeginFreeSpins",
                    t => new StopToBeginFreeSpin<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<StopToBonus<TResponse>>("Bonus",
                    t => new StopToBonus<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<StopToFreeSpin<TResponse>>("FreeSpin",
                    t => new StopToFreeSpin<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<StopToRegularSpin<TResponse>>("RegularSpin",
                    t => new StopToRegularSpin<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<StopToScatter<TResponse>>("Scatter",
                    t => new StopToScatter<TResponse>(t, ResponseHolder));

            builder.From("ImmediatelyStop")
               .MakeTransitionTo<ImmediatelyStopToStop<TResponse>>("Stop",
                    t => new ImmediatelyStopToStop<TResponse>(t, ResponseHolder));

            // In this behavior, BeginFreeSpins has FreeSpin as its only exit and EndOfFreeSpins
            // has Idle. ExtraWinStateMachineBehavior adds a further exit from EndOfFreeSpins.
            builder.From("BeginFreeSpins")
               .MakeTransitionTo<BeginFreeSpinToFreeSpin<TResponse>>("FreeSpin",
                    t => new BeginFreeSpinToFreeSpin<TResponse>(t, ResponseHolder));

            builder.From("EndOfFreeSpins")
               .MakeTransitionTo<EndFreeSpinToIdle<TResponse>>("Idle",
                    t => new EndFreeSpinToIdle<TResponse>(t, ResponseHolder));

            // Scatter can lead into Bonus, RegularSpin, FreeSpin or EndOfFreeSpins, so it sits
            // between Stop or InitGame and the outcome states.
            builder.From("Scatter")
               .MakeTransitionTo<ScatterToBonus<TResponse>>("Bonus",
                    t => new ScatterToBonus<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<ScatterToRegularSpin<TResponse>>("RegularSpin",
                    t => new ScatterToRegularSpin<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<ScatterToFreeSpin<TResponse>>("FreeSpin",
                    t => new ScatterToFreeSpin<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<ScatterToEndFreespin<TResponse>>("EndOfFreeSpins",
                    t => new ScatterToEndFreespin<TResponse>(t, ResponseHolder));
        }
    }
}
