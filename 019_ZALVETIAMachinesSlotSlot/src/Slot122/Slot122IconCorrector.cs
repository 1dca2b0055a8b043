/*
 * Adjusts the first engine's view reels in place after each spin request during regular free
 * spins, and marks bonus spins. On entering the request state, CheckBonusCondition sets the bonus
 * flag from progressive checkpoints. When the state exits, CorrectReels first replaces the listed
 * icons with random regular icons on reels that contain a wild and hold only some of those icons.
 * It then remaps four icon indexes to others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon.Slot122;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot122
{
    internal class Slot122IconCorrector : EnvironmentComponent
    {
        /// <summary>
        /// A single generator, so repeated replacements within one correction do not share a seed.
        /// </summary>
        private readonly Random _random = new Random();
        
        private MultiEngineResponseHolder _multiResponseHolder;

        /// <summary>
        /// Icon indexes of engine 0's wilds; these and the response holder stay null when the
        /// environment is not multi-engine.
        /// </summary>
        private List<int> _wildIcons;
        
        public override void Initialize()
        {
            base.Initialize();

            var env = MachineEnvironment as MultiEngineMachineEnvironment;

            if (env != null)
            {
                _wildIcons = env.MultiSlotParams.Params[0].WildIcons.Select((item) => item.IconIndex).ToList();
                _multiResponseHolder = env.MultiResponseHolder;
            }
        }

        public override void Subscribe()
        {
            base.Subscribe();

            GameStateMachine.MakeRequest.Exited += CorrectReels;
            GameStateMachine.MakeRequest.ParamedEntered += CheckBonusCondition;
        }

        /// <summary>
        /// Sets IsBonus on the response as soon as any checkpoint of any progressive state has the
        /// win type "START_BONUS_GAME". Null responses, null state lists and null checkpoint lists
        /// are skipped.
        /// </summary>
        private void CheckBonusCondition(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse current, ReelsEngine.BaseGame.ReelNetAPI.SpinResponse previous)
        {
            if (current == null || current.ProgressiveStates == null)
            {
                return;
            }

            // The state collection is cast to a List so that it can be indexed.
            var states = current.ProgressiveStates as List<ProgressiveState>;
            for (int i = 0; i < states.Count; i++)
            {
                if (states[i].checkpoints != null)
                {
                    for (int j = 0; j < states[i].checkpoints.Count; j++)
                    {
                        if (states[i].checkpoints[j].winType == "START_BONUS_GAME")
                        {
                            current.IsBonus = true;
                            return;
                        }
                    }
                }
            }
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.Exited -= CorrectReels;
                GameStateMachine.MakeRequest.ParamedEntered -= CheckBonusCondition;
            }

            base.Unsubscribe();
        }

        private void CorrectReels()
        {
            // Corrections apply only during regular free spins; other spins keep the server's
            // reels as received.
            if (!MachineEnvironment.SlotState.IsRegularFreespins)
            {
                return;
            }

            // Only engine 0's reels are corrected, and they are changed in place in the shared
            // response holder, so all later readers see the corrected values.
            List<List<int>> viewReels = _multiResponseHolder.SubViewReels[0];

            // Replacement runs before the remapping below, so it sees the icon values before they
            // are remapped.
            RemoveLongIconsFromFeatureReel(viewReels);

            for (int i = 0; i < viewReels.Count; i++)
            {
                for (int j = 0; j < viewReels[i].Count; j++)
                {
                    int iconIndex = viewReels[i][j];

                    // Fixed one-to-one remapping; an index that is not listed keeps its value.
                    switch (iconIndex)
                    {
                        case 3:
                            iconIndex = 28;
                            break;
                        case 15:
                            iconIndex = 29;
                            break;
                        case 1:
                            iconIndex = 26;
                            break;
                        case 13:
                            iconIndex = 27;
                            break;
                    }

                    viewReels[i][j] = iconIndex;
                }
            }
        }

        private void RemoveLongIconsFromFeatureReel(List<List<int>> viewReels)
        {
            for (int reelNumber = 0; reelNumber < viewReels.Count; reelNumber++)
            {
                if (ContainsFeature(viewReels[reelNumber]) && IsNeedToChange(viewReels[reelNumber]))
                {
                    RemoveIcons(viewReels[reelNumber]);
                }
            }
        }

        private bool ContainsFeature(List<int> reel)
        {
            return reel.Exists(item => _wildIcons.Contains(item));
        }

        /// <summary>
        /// True when the reel contains at least one of the three listed Icons enum values but not
        /// only those. For example, two matches on a three-row reel give 0 &lt; 2 &lt; 3, which is
        /// true; three matches give false. The count does not depend on the loop variable, so the
        /// loop repeats one check, and with no wild icons the result is false.
        /// </summary>
        private bool IsNeedToChange(List<int> reel)
        {
            bool isNeedToChange = false;

            for (int i = 0; i < _wildIcons.Count; i++)
            {
                int fCounter = reel.Count(item => item == (int)Icons.ICON_28 || item == (int)Icons.ICON_4 || item == (int)Icons.ICON_3);
                isNeedToChange |= fCounter > 0 && fCounter < reel.Count;
            }

            return isNeedToChange;
        }

        /// <summary>
        /// Each matching cell gets its own random icon, so the replacements can differ from one
        /// another.
        /// </summary>
        private void RemoveIcons(List<int> reel)
        {
            for (int i = 0; i < reel.Count; i++)
            {
                if (reel[i] == (int)Icons.ICON_28 || reel[i] == (int)Icons.ICON_4 || reel[i] == (int)Icons.ICON_3)
                {
                    reel[i] = GetRandomLowIcon();
                }
            }
        }

        /// <summary>
        /// Picks uniformly from Slot122Helper.RegularSlotIcons; Random.Next(n) returns 0 to n-1, so
        /// every entry can be chosen.
        /// </summary>
        private int GetRandomLowIcon()
        {
            return Slot122Helper.RegularSlotIcons[_random.Next(Slot122Helper.RegularSlotIcons.Length)];
        }
    }
}
