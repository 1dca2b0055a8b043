using ZALVETIA.Machines.Slot.Footer;
using Slots.Common.Scene.Resources;
using Slots.Common;
using Slots.Common.StagesBase;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// Spin-button animation for respin machines: a finished respin sequence that returns to idle
    /// plays the same idle-return step as a regular spin.
    /// </summary>
    internal class RespinsAutoSpinAnimationComponent : AutoSpinAnimationComponent
    {
        private IRespinsStateMachine<SpinResponse> _stateMachine;

        public RespinsAutoSpinAnimationComponent(FooterComponent footerComponent, IFaceliftFeatureChecker faceliftFeatureChecker, IGameSession gameSession, IStageHolder stageHolder)
            : base(footerComponent, faceliftFeatureChecker, gameSession, stageHolder)
        {
        }

        /// <summary>
        /// Caches the respin state machine so the Create overrides can reach EndRespinsToIdle; they
        /// depend on this having run first.
        /// </summary>
        protected override IGameStateMachine<SpinResponse> GetStateMachineInternal()
        {
            return _stateMachine = MachineEnvironment.GetGameStateMachine<IRespinsStateMachine<SpinResponse>>();
        }

        /// <summary>
        /// The base call must come first, since it sets RegularSpinToIdle's action, which is then
        /// copied onto EndRespinsToIdle.
        /// </summary>
        protected override void CreateAutoSpinAnimation()
        {
            base.CreateAutoSpinAnimation();
            ((ITransition)_stateMachine.EndRespinsToIdle).TransitionAction = ((ITransition)_gameStateMachine.RegularSpinToIdle).TransitionAction;
        }

        /// <summary>
        /// Repeated here so switching to regular-spin animation keeps EndRespinsToIdle in step with
        /// RegularSpinToIdle.
        /// </summary>
        protected override void CreateRegularSpinAnimation()
        {
            base.CreateRegularSpinAnimation();
            ((ITransition)_stateMachine.EndRespinsToIdle).TransitionAction = ((ITransition)_gameStateMachine.RegularSpinToIdle).TransitionAction;
        }
    }
}
