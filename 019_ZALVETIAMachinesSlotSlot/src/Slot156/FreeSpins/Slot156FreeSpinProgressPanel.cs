/*
 * Drives the free-spin progress bar. After each spin it matches the counter the bar shows to the
 * server's progressive state and passes the view the reel positions whose icons should fly into
 * the bar. It also plays the dynamite sequence that turns each icon with id 15 into a sticky wild
 * with id 28. Initialize must run before either method, because it fills the reel engine, the
 * action launcher and the explosion length that FallDynamites uses. When UpdateProgressAsync ends
 * a round it passes the view the value 0, and the view then draws nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.Slot.Slot134.SubstituteWild;
using ZALVETIA.Machines.Shared;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Entities;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot156.FreeSpins
{
    internal class Slot156FreeSpinProgressPanel : Slot156ProgressPanelBase<Slot156ProgressPanelViewBase>
    {
        public Slot156FreeSpinProgressPanel(Slot156ProgressPanelViewBase view, List<int> progressIcons,
            IIconsFinder iconsFinder) : base(view, progressIcons, iconsFinder)
        {
        }

        /// <summary>
        /// The sequence is one opening pause and then three actions for each found icon, in order:
        /// the view's dynamite fall into that icon's cell, the swap to a sticky wild, and a wait
        /// for the wild's animation. Icon i uses bar step i, so the first icon explodes step 0.
        /// </summary>
        public Task FallDynamites()
        {
            var icons = _iconsFinder.FindIcons(new []{15});
            var actionSequence = new List<AbstractIntervalAction>
            {
                new EmptyIntervalAction(PauseBeforeFallDinamites)
            };
            for (var i = 0; i < icons.Count; i++)
            {
                var icon = icons[i];
                var stepNumber = i;
                actionSequence.Add(_view.FallDynamite(icon, stepNumber, 0, GetIconTopLeftPosition(icon)));
                actionSequence.Add(new FuncIntervalAction(() =>
                {
                    // icon is declared inside the loop, so each lambda keeps its own cell rather
                    // than the last one found.
                    var entity = _reelEngine.CreateStickyWildIconEntity(icon.Reel, icon.Line, 28);
                    _reelEngine.StopAllAnimations();
                    _reelEngine.StartAnimation(entity, string.Empty);
                }));
                actionSequence.Add(new EmptyIntervalAction(_explodingAnimationDuration));
            }
            return _actionLauncher.StartActionsAsync(actionSequence);
        }

        public override async Task<ProgressResult> UpdateProgressAsync(SpinResult spinResult, ProgressiveState progressiveState)
        {
            var result = new ProgressResult();
            var indexes = spinResult.FindIcons(_progressIcons);
            // Example: with size 5, a server progress of 7 wraps to 2. A shown Current of 3 is
            // above 2, so the bar counts as filled and shows 5. A server progress of 5 wraps to 0
            // but equals the size, so it is also filled. A progress of 4 with Current 3 simply
            // shows 4.
            var currentProgress = progressiveState.currentProgress % progressiveState.progressiveSize;
            if (Current != progressiveState.progressiveSize)
            {
                // Progress that dropped below the shown value, or the server's full mark (the size
                // itself, 0 round it), means the bar filled; the bar is held full.
                if (Current > currentProgress || progressiveState.currentProgress == progressiveState.progressiveSize)
                {
                    if (IsNeedSkipNextIcon)
                    {
                        // This drops as many icons from the front of the list as the wrapped
                        // progress counts, and only the rest are animated into the bar.
                        indexes = indexes.Skip(currentProgress).ToList();
                    }

                    Current = progressiveState.progressiveSize;
                }
                else
                {
                    Current = currentProgress;
                }
            }
            else
            {
                // The bar is already full, so only the first currentProgress icons are animated
                // and the bar stays full.
                indexes = indexes.Take(currentProgress).ToList();
                Current = progressiveState.progressiveSize;
            }
            // No free spins left ends the round: sticky wilds are cleared and the value 0 makes
            // the view return at once without animating.
            if (spinResult.freeSpins == 0)
            {
                _reelEngine.EntitiesEngine.RemoveAllStickyIconEntities();
                Current = 0;
            }
            else if (spinResult.scatter)
            {
                // A scatter replaces any filled or full state with the wrapped value.
                Current = currentProgress;
            }
            await _view.IncrementProgress(Current, progressiveState.progressiveSize, progressiveState.coinsPrizePool,
                indexes);
            return result;
        }

        public void InitProgress(int currentProgress, int progressiveSize, double coinsPrizePool)
        {
            _view.InitProgress(currentProgress, progressiveSize, coinsPrizePool);
        }

        public override void Initialize(ProgressiveState progressiveState, MachineEnvironment machineEnvironment)
        {
            base.Initialize(progressiveState, machineEnvironment);
            // base.Initialize runs first so the reel engine and launcher exist. The unnamed action
            // of icon 28 is the animation FallDynamites starts on each new wild, so its length is
            // the wait after each swap.
            _explodingAnimationDuration = (int)machineEnvironment.IconModel.Icon(28, true).GetActions()[string.Empty].DurationInMilliseconds;
        }
    }
}
