/*
 * Builds the start-of-spin animation for the banana peel feature. It scans the response's visible
 * reels and, for each reel holding the banana peel wild, queues an action that starts the wild
 * activator on that reel. If any reel qualifies, the feature video plays in parallel with those
 * activator starts, which begin after a 3750 ms delay; otherwise a zero-length action is returned.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using System.Collections.Generic;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Machines;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    class WildMonkeysBananaPeelSpinsAnimation:WildMonkeysAnimationBase
    {
        private const int SHOW_BANANA_PEEL_WILDS_DELAY = 3750;
        private const string FEATURE_SCENE_PATH = "slot/features/special.object";
        private const string FEATURE_VIDEO_ID = "gorila_special_video";

        public WildMonkeysBananaPeelSpinsAnimation(LoadContext context) : base(context)
        {
        }
        
        public AbstractIntervalAction GetStartAnimationActions(SpinResponse response, IReelAnimationActivator wildActivator)
        {
            var bananaPeelWildActions = new List<AbstractIntervalAction>();
            // Example: wilds at reel 0 row 2 and at reel 3 rows 0 and 1 give two actions, for
            // reels 0 and 3, because the inner loop breaks at the first match on each reel.
            for (var i = 0; i < response.ViewReels.Count; i++)
            {
                for (var j = 0; j < response.ViewReels[i].Count; j++)
                {
                    var icon = response.ViewReels[i][j];
                    if (WildMonkeysConstants.BANANA_PEEL_WILD_INDEX == icon)
                    {
                        // Copied to a local so each lambda captures its own reel index rather than
                        // the shared loop variable.
                        var reelIndex = i;
                        // The activator is always started with row 0, whatever row the wild was
                        // found in.
                        bananaPeelWildActions.Add(new FuncIntervalAction(() => { wildActivator.Start(reelIndex, 0, WildMonkeysConstants.BANANA_PEEL_WILD_INDEX, 0); }));
                        break;
                    }
                }
            }

            if (bananaPeelWildActions.Count == 0)
            {
                return new EmptyIntervalAction(0);
            }

            // The delay placed first makes every activator start wait 3750 ms, and the starts then
            // run in reel order.
            bananaPeelWildActions.Insert(0, new EmptyIntervalAction(SHOW_BANANA_PEEL_WILDS_DELAY));
            
            return new ParallelInterval(
                ShowVideoActions(FEATURE_SCENE_PATH, FEATURE_VIDEO_ID),
                new SequenceInterval(bananaPeelWildActions)
            );
        }
    }
}
