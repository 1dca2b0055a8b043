using System.Collections.Generic;
using Evtero.Fsm;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;

namespace ZALVETIA.Machines.Shared.Slot.RespinsSlot.StateMachine
{
    /// <summary>
    /// The re-spins' round on the generic game state machine, as the reels engine's re-spins state machine plays it:
    /// a spin whose answer gives re-spins stops into BeginRespins, each re-spin is asked from Respins and stops back
    /// into it while more are left, the last one stops into EndOfRespins, which leads to idle, free spins, their end
    /// or a scatter; RespinsRecovery resumes re-spins left when the game opens, and a bonus may begin, go on with or
    /// end them. BeginRespins, EndOfRespins and RespinsRecovery hand the response on once entered (after the
    /// workers a machine runs on them), so the round goes on by itself.
    /// </summary>
    public class ReSpinGameStateMachineBehavior<TResponse> : StateMachineBehaviorBase<TResponse>
        where TResponse : SpinResponse
    {
        public override StateMachineBehavior BehaviorType => StateMachineBehavior.ReSpins;

        public ReSpinGameStateMachineBehavior(ResponseHolder<TResponse> responseHolder)
            : base(responseHolder)
        {
        }

        protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
        {
            yield return StateMachineBehavior.Regular;
        }

        protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, ExclusiveState stm)
        {
            builder.AddResponseState("BeginRespins").SubscribeOnEntered(() => SendResponseEvent(stm));
            builder.AddResponseState("Respins");
            builder.AddResponseState("EndOfRespins").SubscribeOnEntered(() => SendResponseEvent(stm));
            builder.AddResponseState("RespinsRecovery").SubscribeOnEntered(() => SendResponseEvent(stm));
        }

        /// <summary>
        /// Added after the core's, so on a re-spins answer these win over the regular spin's (a state takes the
        /// last of its transitions that accepts the event).
        /// </summary>
        protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
        {
            builder.From("MakeRequest")
               .MakeTransitionTo("Stop", t => new MakeRequestToStopBeginRespins<TResponse>(t, ResponseHolder))
               .MakeTransitionTo("Stop", t => new MakeRequestToStopRespins<TResponse>(t, ResponseHolder))
               .MakeTransitionTo("Stop", t => new MakeRequestToEndRespins<TResponse>(t, ResponseHolder));

            builder.From("Stop")
               .MakeTransitionTo("BeginRespins", t => new StopToBeginRespins<TResponse>(t, ResponseHolder))
               .MakeTransitionTo("Respins", t => new StopToRespins<TResponse>(t, ResponseHolder))
               .MakeTransitionTo("EndOfRespins", t => new StopToEndRespins<TResponse>(t, ResponseHolder));

            builder.From("BeginRespins")
               .MakeTransitionTo("Respins", t => new BeginRespinsToRespins<TResponse>(t, ResponseHolder));

            builder.From("Respins")
               .MakeTransitionTo("MakeRequest", t => new RespinsToMakeRequest(t));

            builder.From("EndOfRespins")
               .MakeTransitionTo("Idle", t => new EndRespinsToIdle<TResponse>(t, ResponseHolder))
               .MakeTransitionTo("FreeSpin", t => new EndRespinsToFreeSpin<TResponse>(t, ResponseHolder))
               .MakeTransitionTo("EndOfFreeSpins", t => new EndRespinsToEndFreeSpin<TResponse>(t, ResponseHolder))
               .MakeTransitionTo("Scatter", t => new EndRespinsToScatter<TResponse>(t, ResponseHolder));

            builder.From("InitGame")
               .MakeTransitionTo("RespinsRecovery", t => new InitToRespinsRecovery<TResponse>(t, ResponseHolder));

            builder.From("RespinsRecovery")
               .MakeTransitionTo("Respins", t => new RespinsRecoveryToRespin<TResponse>(t, ResponseHolder));

            builder.From("Bonus")
               .MakeTransitionTo("BeginRespins", t => new BonusToBeginRespins<TResponse>(t, ResponseHolder))
               .MakeTransitionTo("Respins", t => new BonusToRespins<TResponse>(t, ResponseHolder))
               .MakeTransitionTo("EndOfRespins", t => new BonusToEndRespins<TResponse>(t, ResponseHolder));
        }
    }
}
