/*
 * Decides after a stop whether the animated reel engine is switched off, and rewrites reels for
 * display in two cases. IsAvailable reads the current and previous responses from the stop state.
 * DisableAnimEngine wraps a check in a function action: when the engine is available and a
 * selectable scatter minigame was hit, it substitutes icons on the first reel engine, then
 * deactivates the anim engine. SetViewReels passes reels through unchanged except on the last
 * re-spin, where one icon id is replaced by random picks.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot137;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot178.Animation
{
    internal class Slot178AnimReelEngineComponent : Slot137AnimReelEngineComponent
    {
        protected override bool IsAvailable
        {
            get
            {
                var current = GameStateMachine.Stop.CurrentResponse;
                var previous = GameStateMachine.Stop.PreviousResponse;
                // Because && binds tighter than ||, this reads: WinLines present, and either a
                // selectable scatter minigame or a win on a line index above 0 with zero free
                // spins in both the current and previous response. Example: a line win on index 3
                // during free spins does not count.
                var isWin = current?.WinLines != null &&
                            (IsSelectScatterMiniGame(current) || current.WinLines.Any(line => line.LineIndex > 0) &&
                             current.CurrentFreeSpins == 0 && previous.CurrentFreeSpins == 0);
                // An active re-spin overrides the win and makes the property false.
                if (isWin && _reSpinDetector.IsActive(null, current, previous))
                {
                    return false;
                }
                return isWin;
            }
        }
        public override AbstractIntervalAction DisableAnimEngine => new FuncIntervalAction(() =>
        {
            if (IsAvailable)
            {
                var response = GameStateMachine.Stop.CurrentResponse;
                if (IsSelectScatterMiniGame(response))
                {
                    // The substituted reels go to ReelEngines[0] through base.SetViewReels, so the
                    // last re-spin replacement below is not applied to them.
                    SubtituteScatterIcons(response);
                }
                SetActiveAnimEngine(false);
            }
        }, true);

        private readonly IActivityReSpinDetector _reSpinDetector;
        private readonly IList<int> _scatterMiniGameIds;
        private readonly System.Random _random;

        public Slot178AnimReelEngineComponent(IActivityReSpinDetector reSpinDetector, int animEngineIndex, int regularEngineIndex, IList<int> scatterMiniGameIds)
            :base(animEngineIndex, regularEngineIndex)
        {
            // A single Random with the default seed serves every icon pick.
            _random = new System.Random();
            _reSpinDetector = reSpinDetector;
            _scatterMiniGameIds = scatterMiniGameIds;
        }

        /// <summary>
        /// A scatter response counts only when its miniGameId is in the list passed to the
        /// constructor.
        /// </summary>
        private bool IsSelectScatterMiniGame(SpinResponse response) =>
            response.IsScatter && _scatterMiniGameIds.Contains(response.miniGameId);

        private void SubtituteScatterIcons(SpinResponse current)
        {
            var viewReels = current.ViewReels
                .Select((line, index) => line.Select(i => i == 1 ? 32 : i).ToList())
                .ToList();
            base.SetViewReels(ReelEngines[0], viewReels);
        }

        protected override void SetViewReels(ReelEngine engine, List<List<int>> viewReels)
        {
            var current = GameStateMachine.Stop.CurrentResponse;
            var previous = GameStateMachine.Stop.PreviousResponse;
            if (!_reSpinDetector.IsLastReSpin(current, previous))
            {
                base.SetViewReels(engine, viewReels);
                return;
            }

            SetViewReelsWithReplacedIcons(engine, viewReels);
        }

        protected virtual void SetViewReelsWithReplacedIcons(ReelEngine engine, IEnumerable<List<int>> viewReels)
        {
            // Every 28 is replaced: on reel index 0 by a pick from FirstReelIconIds, on every
            // other reel by a pick from LowIconIds, each drawn separately. Example:
            // [[28,5],[28,28]] can become [[f,5],[a,b]], with a and b picked independently.
            var updatedViewReels = viewReels.Select((line, index) => line.Select(i => i == 28 ? index == 0 ? GetFirstRandom() : GetOtherRandom() : i).ToList()).ToList();
            base.SetViewReels(engine, updatedViewReels);
        }

        private int GetOtherRandom()
        {
            // Picks one id from the list, each with the same chance.
            return Slot178Constants.LowIconIds.ElementAt(_random.Next(Slot178Constants.LowIconIds.Count()));
        }

        private int GetFirstRandom()
        {
            return Slot178Constants.FirstReelIconIds.ElementAt(_random.Next(Slot178Constants.FirstReelIconIds.Count()));
        }
    }
}
