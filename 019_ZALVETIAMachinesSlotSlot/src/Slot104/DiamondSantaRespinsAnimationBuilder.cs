/*
 * Maps each phase of the respins cycle to an animation built by the Diamond Santa factory. Each
 * interface method takes the current spin response and passes on its view reels, win lines or free
 * spin data. With them go reel configs, the reel engine and sound models read from the shared
 * respins context. Every call builds a new action and nothing is cached. Most phases use the free
 * spin sound model; only the begin-respin intro uses the regular spin sound model.
 */
using Evtero.Actions.Interval;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot104
{
    internal class DiamondSantaRespinsAnimationBuilder : RespinsSlot.IRespinsAnimationBuilder
    {
        private readonly DiamondSantaAnimationFactory _factory;
        private readonly RespinsSlot.RespinsAnimationContext _context;

        public DiamondSantaRespinsAnimationBuilder(DiamondSantaAnimationFactory factory,
            RespinsSlot.RespinsAnimationContext context)
        {
            _factory = factory;
            _context = context;
        }

        public AbstractIntervalAction RespinsRecoveryAnimation(SpinResponse current)
        {
            // Recovery takes its positions from restoredIconsIndexes on the context's spin result,
            // not from the response.
            return _factory.CreateRespinRecoveryAnimation(current.ViewReels, _context.SpinResult.restoredIconsIndexes);
        }

        public AbstractIntervalAction RespinsToMakeRequestAnimation(SpinResponse current)
        {
            // Starting a respin needs no data from the response, only free spin config, free spin
            // sounds and anticipation config.
            return _factory.CreateStartRespinPlan(_context.ReelsGame.GameConfig.FreeSpinConfig,
                _context.GameEnvironment.FreeSpinSoundModel, _context.ReelsGame.GameConfig.AnticipationConfig);
        }

        public AbstractIntervalAction MakeRequestToStopBeginRespinsAnimation(SpinResponse current)
        {
            // The begin-respins intro and the first reel stop plan run in parallel, so the intro
            // plays while the reels come to rest. The intro uses the regular spin sound model and
            // the stop plan the free spin one.
            return new ParallelInterval(
                _factory.CreateBeginRespinAnimation(_context.ReelsGame.GameConfig.FreeSpinConfig,
                    _context.GameEnvironment.RegularSpinSoundModel),
                _factory.CreateStopRespinPlan(current.ViewReels, _context.GameEnvironment.ReelEngine,
                    _context.ReelsGame.GameConfig.AnticipationConfig, _context.ReelsGame.GameConfig.FreeSpinConfig,
                    _context.GameEnvironment.FreeSpinSoundModel));
        }

        public AbstractIntervalAction StopToBeginRespinsAnimation(SpinResponse current)
        {
            return _factory.CreateRespinWinAnimation(current.WinLines, current.ViewReels,
                _context.ReelsGame.GameConfig.FreeSpinConfig, _context.GameEnvironment.FreeSpinSoundModel);
        }

        public AbstractIntervalAction MakeRequestToStopRespinsAnimation(SpinResponse current)
        {
            // Later respins use the same stop plan as the first, without the intro.
            return _factory.CreateStopRespinPlan(current.ViewReels, _context.GameEnvironment.ReelEngine,
                _context.ReelsGame.GameConfig.AnticipationConfig, _context.ReelsGame.GameConfig.FreeSpinConfig,
                _context.GameEnvironment.FreeSpinSoundModel);
        }

        public AbstractIntervalAction StopToRespinsAnimation(SpinResponse current)
        {
            // Mid-respin wins use the same win animation as the first respin.
            return _factory.CreateRespinWinAnimation(current.WinLines, current.ViewReels,
                _context.ReelsGame.GameConfig.FreeSpinConfig, _context.GameEnvironment.FreeSpinSoundModel);
        }

        public AbstractIntervalAction StopToEndRespinsAnimation(SpinResponse current)
        {
            // The end-of-respins animation finishes before the last win is shown. The boolean
            // tells the last-win animation whether the response carries any free spins.
            return new SequenceInterval(
                _factory.CreateEndOfRespinAnimation(current.ViewReels),
                _factory.CreateLastWinAnimation(current.WinLines, current.ViewReels, current.FreeSpins.Count > 0,
                    _context.ReelsGame.GameConfig.FreeSpinConfig, _context.GameEnvironment.FreeSpinSoundModel)
            );
        }
    }
}
