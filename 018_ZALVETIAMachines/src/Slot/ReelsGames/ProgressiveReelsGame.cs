/*
 * Extends the base reels game with an autospin loop that can be paused, and keeps one mini game
 * id, the progressive game, out of scatter handling. Autospin requests are dropped while paused.
 * SetPauseAutospins restarts them when the pause is lifted and spins are still counted.
 */
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.ReelsGames
{
    public class ProgressiveReelsGame : BaseReelsGame
    {
        private bool _pauseAutospins;
        private readonly int _progressiveGameId;

        public ProgressiveReelsGame(IGameConfig gameConfig, int progressiveGameId, int maxReSpinsQuantity = default)
            : base(gameConfig, maxReSpinsQuantity)
        {
            _progressiveGameId = progressiveGameId;
        }

        protected override void DoAutoSpin()
        {
            if (!_pauseAutospins)
                base.DoAutoSpin();
        }

        public void SetPauseAutospins(bool b)
        {
            _pauseAutospins = b;
            // После снятия паузы необходимо продолжить автоматические спины
            if(!_pauseAutospins && _autoSpinsCount != 0)
                DoAutoSpin();
        }
        
        /// <summary>
        /// A response whose miniGameId equals the progressive id is never treated as a scatter
        /// game, even when the base test passes.
        /// </summary>
        protected override bool IsScatterGame(SpinResponse response) => base.IsScatterGame(response) && response.miniGameId != _progressiveGameId;

        protected override void ScatterOnStartGame(int miniGameId)
        {
            if (miniGameId != _progressiveGameId)
                base.ScatterOnStartGame(miniGameId);
        }
    }
}
