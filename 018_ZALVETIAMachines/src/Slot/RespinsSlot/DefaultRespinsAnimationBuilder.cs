/*
 * Builds each respin transition's animation from BaseActionPlanBuilder plans. The spin that opens
 * the round stops and shows its win with the regular spin config and sounds. The respins spin,
 * stop and show their wins with RespinConfig and the free spin sounds. Every method is virtual, so
 * a machine can replace single animations and keep the rest.
 */
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    /// <summary>
    /// Respin animations from the slot's action plans: the spin that begins the round stops and shows its win as a
    /// regular spin does; the respins start, stop and show their wins as free spins do (with the respins' config
    /// where the game config has one).
    /// </summary>
    public class DefaultRespinsAnimationBuilder : IRespinsAnimationBuilder
    {
        private readonly BaseActionPlanBuilder _actionPlanBuilder;
        private readonly RespinsAnimationContext _context;

        public DefaultRespinsAnimationBuilder(BaseActionPlanBuilder actionPlanBuilder, RespinsAnimationContext context)
        {
            _actionPlanBuilder = actionPlanBuilder;
            _context = context;
        }

        private IGameConfig GameConfig => _context.ReelsGame.GameConfig;

        /// <summary>
        /// Falls back to the free spin config when the game config has no ReSpinConfig, so a
        /// machine without a respin-specific config reuses its free spin config.
        /// </summary>
        private ISpinConfig RespinConfig => GameConfig.ReSpinConfig ?? GameConfig.FreeSpinConfig;

        /// <summary>
        /// Respins use the free spin sound model in every case, whichever config RespinConfig
        /// picks.
        /// </summary>
        private IReelSoundModel RespinSounds => _context.GameEnvironment.FreeSpinSoundModel;

        public virtual AbstractIntervalAction RespinsRecoveryAnimation(SpinResponse current)
        {
            // Recovery plays no animation of its own.
            return new EmptyIntervalAction();
        }

        public virtual AbstractIntervalAction RespinsToMakeRequestAnimation(SpinResponse current)
        {
            return _actionPlanBuilder.BuildStartSpinPlan(RespinConfig, RespinSounds, GameConfig.AnticipationConfig);
        }

        public virtual AbstractIntervalAction MakeRequestToStopBeginRespinsAnimation(SpinResponse current)
        {
            // The opening spin stops with the regular config and sounds, not with RespinConfig,
            // since it is not yet a respin.
            return _actionPlanBuilder.BuildStopRegularSpinPlan(current.ViewReels, GameConfig.RegularSpinConfig,
                _context.GameEnvironment.RegularSpinSoundModel);
        }

        public virtual AbstractIntervalAction StopToBeginRespinsAnimation(SpinResponse current)
        {
            return _actionPlanBuilder.BuildRegularLineAnimation(current.WinLines, current.ViewReels,
                GameConfig.RegularSpinConfig, _context.GameEnvironment.RegularSpinSoundModel);
        }

        public virtual AbstractIntervalAction MakeRequestToStopRespinsAnimation(SpinResponse current)
        {
            return _actionPlanBuilder.BuildStopRegularSpinPlan(current.ViewReels, RespinConfig, RespinSounds);
        }

        public virtual AbstractIntervalAction StopToRespinsAnimation(SpinResponse current)
        {
            return _actionPlanBuilder.BuildFreeSpinsLineAnimation(current.WinLines, current.ViewReels, RespinConfig, RespinSounds);
        }

        public virtual AbstractIntervalAction StopToEndRespinsAnimation(SpinResponse current)
        {
            // This builds the same plan as StopToRespinsAnimation, so the last respin looks
            // different only if a subclass overrides one of the two.
            return _actionPlanBuilder.BuildFreeSpinsLineAnimation(current.WinLines, current.ViewReels, RespinConfig, RespinSounds);
        }
    }
}
