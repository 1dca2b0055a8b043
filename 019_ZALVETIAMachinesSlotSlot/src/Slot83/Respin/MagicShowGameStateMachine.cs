/*
 * Extends the base state machine with a RespinRecovery state. It is entered from InitGame when
 * reel 2 holds icon 15 and there are no free spins. It is entered from FreeSpinRecovery when reel
 * 2 holds 15 and free spins are pending or counted, and from BeginFreeSpins when reel 2 holds 15
 * and free spins are pending. It leaves to Idle, EndOfFreeSpins or FreeSpin when the response has
 * zero, one or more than one pending free spin.
 */
using ZALVETIA.Machines.Slot.Slot.Slot83.Respin.Transitions;
using Evtero;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot83.Respin
{
    internal class MagicShowGameStateMachine<TResponse> : GameStateMachine<TResponse> where TResponse : SpinResponse
    {
        public ResponseState<TResponse> RespinRecovery { get; private set; }
        public MagicShowFreespinRecoveryToRespinRecovery<TResponse> FreespinRecoveryToRespinRecovery { get; private set; }
        public MagicShowBeginFreeSpinsToRespinRecovery<TResponse> BeginFreeSpinsToRespinRecovery { get; private set; }
        public MagicShowRespinToIdle<TResponse> MagicShowRespinToIdle { get; private set; }
        public MagicShowRespinRecoveryToEndFreeSpins<TResponse> MagicShowRespinRecoveryToEndFreeSpins { get; private set; }
        public MagicShowRespinToFreeSpins<TResponse> MagicShowRespinToFreeSpins { get; private set; }
        public MagicShowInitToRespinRecovery<TResponse> MagicShowInitToRespinRecovery { get; private set; }

        public MagicShowGameStateMachine(IFramePulse pulse, ISpinRequestor<TResponse> spinRequestor) : base(pulse, spinRequestor)
        {
        }
        
        protected override void CreateStates()
        {
            // The base states are created first, because the transitions below attach to them.
            base.CreateStates();
            RespinRecovery = CreateState("RespinRecovery");
        }
        
        protected override void CreateTransitions()
        {
            // The base transitions are created before these, and RespinRecovery must already exist
            // from CreateStates.
            base.CreateTransitions();
                
            MagicShowRespinRecoveryToEndFreeSpins =
                new MagicShowRespinRecoveryToEndFreeSpins<TResponse>(EndOfFreeSpins, ResponseHolder);
            // The three exits from RespinRecovery test FreeSpins.Count for exactly 1, exactly 0
            // and more than 1, so at most one of them matches any response.
            RespinRecovery.AddTransition(MagicShowRespinRecoveryToEndFreeSpins);
            
            FreespinRecoveryToRespinRecovery =
                new MagicShowFreespinRecoveryToRespinRecovery<TResponse>(RespinRecovery, ResponseHolder);
            FreeSpinRecovery.AddTransition(FreespinRecoveryToRespinRecovery);
            
            BeginFreeSpinsToRespinRecovery =
                new MagicShowBeginFreeSpinsToRespinRecovery<TResponse>(RespinRecovery, ResponseHolder);
            BeginFreeSpins.AddTransition(BeginFreeSpinsToRespinRecovery);

            MagicShowRespinToIdle =
                new MagicShowRespinToIdle<TResponse>(Idle, ResponseHolder);
            RespinRecovery.AddTransition(MagicShowRespinToIdle);
            
            MagicShowRespinToFreeSpins =
                new MagicShowRespinToFreeSpins<TResponse>(FreeSpin, ResponseHolder);
            RespinRecovery.AddTransition(MagicShowRespinToFreeSpins);
            
            MagicShowInitToRespinRecovery =
                new MagicShowInitToRespinRecovery<TResponse>(RespinRecovery, ResponseHolder);
            InitGame.AddTransition(MagicShowInitToRespinRecovery);
        }
    }
}
