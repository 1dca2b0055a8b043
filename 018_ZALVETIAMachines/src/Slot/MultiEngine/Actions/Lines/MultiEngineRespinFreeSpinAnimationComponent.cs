/*
 * Extends the free spin animation component to a respins state machine. It fetches the typed
 * machine, binds animation builders to each respin transition, and lets three respin states resume
 * straight away. It also gives bonus and end transitions the actions of matching transitions. The
 * type parameter lets subclasses use a derived state machine, while the plain class at the end
 * uses the base one. The animation methods are virtual, so single steps can be changed without
 * touching the wiring.
 */
using System;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Transitions;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.RespinsSlot;

namespace ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines
{
    internal class MultiEngineRespinFreeSpinAnimationComponent<TStateMachine> :
        MultiEngineFreeSpinAnimationComponent
        where TStateMachine : RespinsStateMachine<SpinResponse>
    {
        /// <summary>
        /// Set only in GetStateMachineInternal; Initialize reads it after base.Initialize, so it
        /// must already be set by then.
        /// </summary>
        protected TStateMachine RespinsStateMachine { get; private set; }

        #region ReSpinConfig

        private ISpinConfig ReSpinConfig
        {
            get
            {
                // Without a respin config, respins use the free spin config.
                return MachineEnvironment.GameConfig.ReSpinConfig ?? MachineEnvironment.GameConfig.FreeSpinConfig;
            }
        }

        #endregion

        #region GetStateMachine methods

        protected override GameStateMachine<SpinResponse> GetStateMachineInternal()
        {
            RespinsStateMachine = MachineEnvironment.GetGameStateMachine<TStateMachine>();
            return RespinsStateMachine;
        }

        #endregion

        public override void Initialize()
        {
            base.Initialize();

            RespinsStateMachine.MakeRequestToStopBeginRespins.SetLazyAnimation<MakeRequestToStopBeginRespins<SpinResponse>>(MakeRequestToStopBeginRespinsAnimation);

            RespinsStateMachine.StopToBeginRespins.SetLazyAnimation<StopToBeginRespins<SpinResponse>>(StopToBeginRespinsAnimation);
            RespinsStateMachine.StopToRespins.SetLazyAnimation<StopToRespins<SpinResponse>>(StopToRespinsAnimation);
            // This transition's builder takes no response, so the lambda reads the Stop state's
            // current response each time it runs.
            RespinsStateMachine.RespinsToMakeRequest.SetLazyAnimation<RespinsToMakeRequest>(() =>  RespinsToMakeRequestAnimation(RespinsStateMachine.Stop.CurrentResponse));
            RespinsStateMachine.MakeRequestToStopRespins.SetLazyAnimation< MakeRequestToStopRespins<SpinResponse>>(MakeRequestToStopRespinsAnimation);
            // Ending respins from a request uses the same stop animation as continuing them.
            RespinsStateMachine.MakeRequestToEndRespins.SetLazyAnimation< MakeRequestToEndRespins<SpinResponse>>(MakeRequestToStopRespinsAnimation);
            RespinsStateMachine.StopToEndRespins.SetLazyAnimation<StopToEndRespins<SpinResponse>>(StopToEndRespinsAnimation);

            // The four recovery entries share one builder, which by default returns an empty,
            // zero-length action.
            RespinsStateMachine.InitToRespinsRecovery.SetLazyAnimation<InitToRespinsRecovery<SpinResponse>>(RespinsRecoveryAnimation);
            RespinsStateMachine.FreeSpinRecoveryToRespinsRecovery.SetLazyAnimation<FreeSpinRecoveryToRespinsRecovery<SpinResponse>>(RespinsRecoveryAnimation);
            RespinsStateMachine.EndFreeSpinToRespinRecovery.SetLazyAnimation<EndFreeSpinToRespinRecovery<SpinResponse>>(RespinsRecoveryAnimation);
            RespinsStateMachine.BeginFreeSpinToRespinRecovery.SetLazyAnimation<BeginFreeSpinToRespinRecovery<SpinResponse>>(RespinsRecoveryAnimation);

            // Entering each of these three states runs Resume, so the machine goes on without a
            // further trigger.
            RespinsStateMachine.BeginRespins.EnterAction = new FuncIntervalAction(RespinsStateMachine.Resume, true);
            RespinsStateMachine.EndOfRespins.EnterAction = new FuncIntervalAction(RespinsStateMachine.Resume, true);
            RespinsStateMachine.RespinsRecovery.EnterAction = new FuncIntervalAction(RespinsStateMachine.Resume, true);

            // This copies the value Action has now; a later reassignment on RegularSpinToIdle is
            // not seen here.
            RespinsStateMachine.EndRespinsToIdle.Action = RespinsStateMachine.RegularSpinToIdle.Action;

            // These read the Stop transitions' Action values after the SetLazyAnimation calls
            // above, so they take what those calls left there.
            RespinsStateMachine.BonusToBeginRespins.Action = RespinsStateMachine.StopToBeginRespins.Action;
            RespinsStateMachine.BonusToRespins.Action = RespinsStateMachine.StopToRespins.Action;
            RespinsStateMachine.BonusToEndRespins.Action = RespinsStateMachine.StopToEndRespins.Action;
        }

        /// <summary>
        /// Respin line wins use the free spin line action unless a subclass overrides this.
        /// </summary>
        protected virtual AbstractIntervalAction BuildReSpinLineAction(SpinResponse response, ISpinConfig spinConfig)
        {
            return BuildFreeSpinLineAction(response, spinConfig);
        }

        protected virtual AbstractIntervalAction RespinsRecoveryAnimation(SpinResponse current)
        {
            return new EmptyIntervalAction(0); 
        }

        protected virtual AbstractIntervalAction RespinsToMakeRequestAnimation(SpinResponse current)
        {
            return CreateStartSpinAnimation(ReSpinConfig);
        }

        protected virtual AbstractIntervalAction MakeRequestToStopBeginRespinsAnimation(SpinResponse current)
        {
            // Stopping into the start of respins uses the regular spin config and sound model, not
            // the respin ones.
            return CreateSlotStopAction(current, GetRegularSpinConfig(), GetRegularSoundModel());
        }

        protected virtual AbstractIntervalAction StopToBeginRespinsAnimation(SpinResponse current)
        {
            // The line wins are shown first, then the next spin starts with the respin config.
            return new SequenceInterval(
                BuildReSpinLineAction(current, ReSpinConfig),
                CreateStartSpinAnimation(ReSpinConfig));
        }

        protected virtual AbstractIntervalAction MakeRequestToStopRespinsAnimation(SpinResponse current, SpinResponse previous)
        {
            // When FreeSpinWasNotInterrupted holds, the stop uses the respin config and the free
            // spin sounds. Otherwise it uses the regular ones.
            var wasBegin = FreeSpinWasNotInterrupted(current, previous);
            var config = wasBegin ? ReSpinConfig : GetRegularSpinConfig();
            var soundModel = wasBegin ? MachineEnvironment.FreeSpinSoundModel : GetRegularSoundModel();

            return CreateSlotStopAction(current, config, soundModel);
        }

        protected virtual AbstractIntervalAction StopToRespinsAnimation(SpinResponse current)
        {
            return CreateStartSpinAnimation(ReSpinConfig);
        }

        protected virtual AbstractIntervalAction StopToEndRespinsAnimation(SpinResponse current)
        {
            // Outside regular free spins and autospins, the end of respins plays nothing.
            // Otherwise the final respin's line wins are shown.
            if (!_slotState.IsRegularFreespins && !_slotState.IsAutospins)
            {
                return new EmptyIntervalAction(0);
            }
            return BuildReSpinLineAction(current, ReSpinConfig);
        }
    }

    /// <summary>The same on the machine's respins state machine as it stands (no subclass of it).</summary>
    internal class MultiEngineRespinFreeSpinAnimationComponent :
        MultiEngineRespinFreeSpinAnimationComponent<RespinsStateMachine<SpinResponse>>
    {
    }
}
