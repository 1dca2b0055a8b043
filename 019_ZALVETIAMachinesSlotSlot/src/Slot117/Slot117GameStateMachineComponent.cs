/*
 * After each spin request, rewrites a losing response so that reel 2 loses its special icon 14 or
 * 16. DoRequest passes every non-null response to ChangeLadyIcon, which changes the response's
 * view reels in place, so later readers of the response see the new icon. The replacement is a
 * random low icon that reel 1 does not already show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ReelsEngine.BaseGame.ReelNetAPI;

using ZALVETIA.Machines.Slot.SlotCommon.GameStateMachine;

namespace ZALVETIA.Machines.Slot.Slot.Slot117
{
    internal class Slot117GameStateMachineComponent : NewGameStateMachineComponent
    {
        /// <summary>
        /// Checked in this order: 14 before 16.
        /// </summary>
        readonly List<int> _specialIcons = new List<int>() { 14, 16 };

        System.Random _random = new System.Random();

        public override async Task<SpinResponse> DoRequest()
        {
            var response = await base.DoRequest();

            if (response != null)
                ChangeLadyIcon(response);

            return response;
        }

        private void ChangeLadyIcon(SpinResponse response)
        {
            // Responses with any win line are left as returned.
            if (response.WinLines.Count == 0)
            {
                var lady = response.ViewReels[2];
                var index = FindSpecialIconIndex(lady, _specialIcons);

                if (index != -1)
                {
                    var hostess = response.ViewReels[1];

                    // Starts with every position in LOW_ICONS and drops each whose icon appears on
                    // reel 1; with four low icons and reel 1 showing LOW_ICONS[1], the choice is
                    // among positions 0, 2 and 3.
                    var freeReels = new List<int>(Enumerable.Range(0,
                        SlotCommon.Slot117.Slot117Constants.LOW_ICONS.Length));

                    for (int i = SlotCommon.Slot117.Slot117Constants.LOW_ICONS.Length - 1; i >= 0; i--)
                    {
                        if (hostess.Contains(SlotCommon.Slot117.Slot117Constants.LOW_ICONS[i]))
                        {
                            freeReels.Remove(i);
                        }
                    }

                    lady[index] = SlotCommon.Slot117.Slot117Constants.LOW_ICONS[freeReels[_random.Next(freeReels.Count)]];
                }
            }
        }

        /// <summary>
        /// Returns the row of the first occurrence of the first listed icon found on the reel, or
        /// -1, so at most one position changes per response.
        /// </summary>
        private int FindSpecialIconIndex(List<int> reel, List<int> specialIndexes)
        {
            foreach (var specialIndex in specialIndexes)
            {
                if (reel.Contains(specialIndex))
                {
                    return reel.IndexOf(specialIndex);
                }
            }

            return -1;
        }
    }
}
