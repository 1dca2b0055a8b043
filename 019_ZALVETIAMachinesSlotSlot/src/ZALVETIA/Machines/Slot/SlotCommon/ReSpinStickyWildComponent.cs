/*
 * Covers each kept cell that shows one of the given sticky wild icons with a sticky wild entity as
 * the reels stop, and removes every sticky icon entity when the re-spins end. Load stores the
 * reels game and slot params, and Subscribe and Initialize then use the reels game, so Load has to
 * run first. Initialize adds a lazy parallel action to the stopping process, so each spin's cells
 * are read from that spin's result.
 */
using System.Collections.Generic;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ZALVETIA.Machines.Core.Actions;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using static ReelsEngine.EventArgs.ReSpins;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The wilds that stick through re-spins: as the reels stop, each cell the answer keeps (its restored icons) that
    /// shows one of the sticky wilds is covered by a sticky wild entity; when the re-spins end, the sticky wilds go.
    /// </summary>
    public class ReSpinStickyWildComponent : EnvironmentComponent
    {
        protected readonly List<int> _stickyWildIndexes;
        protected BaseReelsGame _reelsGame;
        protected ReelEngine _reelEngine;
        protected ResponseWrapper _responseWrapper;
        protected IGraphicsSlotParams _slotParams;

        public ReSpinStickyWildComponent(List<int> stickyWildIndexes)
        {
            _stickyWildIndexes = stickyWildIndexes;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _reelsGame = context.ReelsGame;
            _responseWrapper = context.ResponseWrapper;
            _slotParams = context.SlotParams;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            _reelsGame.EndReSpin += ReelsGameOnEndReSpins;
        }

        public override void Initialize()
        {
            base.Initialize();
            _reelEngine = _reelsGame.ReelEngine;
            // LazyAction builds its action only when it runs, so it reads the current spin's
            // result rather than the one at Initialize; with no restored indexes it contributes an
            // empty action.
            _reelsGame.GameLogic.AddParallelAction(_reelsGame.GameLogic.MakeRequestToStoppingNextProcess,
                new LazyAction(() => SpinResult?.restoredIconsIndexes == null
                    ? new EmptyIntervalAction()
                    : InitStickyWildAction(SpinResult.restoredIconsIndexes, SpinResult.viewReels, new EmptyIntervalAction())));
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            // _reelsGame is set only by Load, so this lets Unsubscribe run before Load without a
            // null dereference.
            if (_reelsGame != null)
            {
                _reelsGame.EndReSpin -= ReelsGameOnEndReSpins;
            }
        }

        protected void ReelsGameOnEndReSpins(End end)
        {
            _reelsGame.ReelEngine.EntitiesEngine.RemoveAllStickyIconEntities();
        }

        /// <summary>Covers the kept cells that show a sticky wild (and hold none yet) as the action begins.</summary>
        protected virtual EmptyIntervalAction InitStickyWildAction(List<int> restoredIconsIndexes, List<List<int>> viewReels, EmptyIntervalAction action)
        {
            foreach (var index in restoredIconsIndexes)
            {
                var reel = index % _slotParams.SlotColumns;
                var line = index / _slotParams.SlotColumns;
                // viewReels is indexed row first here, [line][reel].
                var icon = viewReels[line][reel];
                if (_stickyWildIndexes.Contains(icon))
                {
                    // reel, line and icon are declared inside the loop, so each handler keeps its
                    // own cell; entities are made only when the action begins.
                    action.Beginning += () =>
                    {
                        // A cell kept over several re-spins already holds its entity, so no second
                        // one is created.
                        if (_reelsGame.ReelEngine.GetStickyIconEntity(reel, line) == null)
                            _reelsGame.ReelEngine.CreateStickyWildEntity(reel, line, icon, _reelsGame.ReelEngine.IconModel);
                    };
                }
            }
            return action;
        }
    }
}
