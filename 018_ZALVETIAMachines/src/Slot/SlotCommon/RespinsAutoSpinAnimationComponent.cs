/*
 * Adapts the auto-spin animation component to a respins state machine. GetStateMachineInternal
 * fetches the respins state machine from the machine environment and caches it. Both
 * animation-creation overrides run the base setup, then give the end-respins-to-idle transition
 * the same action as the regular spin-to-idle one.
 */
using ZALVETIA.Machines.Slot.Footer;
using Slots.Common.Scene.Resources;
using Slots.Common;
using Slots.Common.StagesBase;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.RespinsSlot;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    internal class RespinsAutoSpinAnimationComponent : AutoSpinAnimationComponent
    {
        /// <summary>
        /// Assigned only in GetStateMachineInternal, so that method must run before either create
        /// method or the overrides dereference null.
        /// </summary>
        private RespinsStateMachine<SpinResponse> _stateMachine;

        public RespinsAutoSpinAnimationComponent(FooterComponent footerComponent) : base(footerComponent)
        {
        }

        public RespinsAutoSpinAnimationComponent(FooterComponent footerComponent, IFaceliftFeatureChecker faceliftFeatureChecker, IGameSession gameSession, IStageHolder stageHolder)
            : base(footerComponent, faceliftFeatureChecker, gameSession, stageHolder)
        {
        }

        protected override GameStateMachine<SpinResponse> GetStateMachineInternal()
        {
            // The assignment expression both caches the typed instance and returns it to the base
            // class.
            return _stateMachine = MachineEnvironment.GetGameStateMachine<RespinsStateMachine<SpinResponse>>();
        }

        protected override void CreateAutoSpinAnimation()
        {
            base.CreateAutoSpinAnimation();
            // Copied after the base call so it picks up the action the base setup leaves on
            // RegularSpinToIdle.
            _stateMachine.EndRespinsToIdle.Action = _gameStateMachine.RegularSpinToIdle.Action;
        }

        protected override void CreateRegularSpinAnimation()
        {
            base.CreateRegularSpinAnimation();
            _stateMachine.EndRespinsToIdle.Action = _gameStateMachine.RegularSpinToIdle.Action;
        }
    }
}
