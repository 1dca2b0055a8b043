/*
 * After the base conversion, replaces every initial reel icon outside the allowed set for the
 * current mode with a random icon from that set. The reel lists are edited in place.
 */
using System;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ReelsEngine.BaseGame.ReelNetAPI;
using System.Collections.Generic;
using System.Linq;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot158
{
    internal class Slot158StartGameResponseProvider : StartGameResponseProvider
    {
        public override ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse ConvertObject(Slots.Common.API.Model.Machine.StartGameResponse gameResponse)
        {
            var convertedResponse = base.ConvertObject(gameResponse);
            // A freeSpinModeId above zero picks the small set, otherwise the large one; ToList
            // copies the constant so the filter works on its own list.
            var iconFilter = convertedResponse.SpinResponse.freeSpinModeId > 0 ?
                Slot158Constants.SmallIconSet.ToList() :
                Slot158Constants.LargeIconSet.ToList();

            FilterReels(convertedResponse.InitialReels, iconFilter);

            return convertedResponse;
        }

        protected void FilterReels(List<List<int>> reels, List<int> iconSet)
        {
            var random = new Random();

            foreach (var reel in reels)
            {
                for (var i = 0; i < reel.Count; i++)
                {
                    var icon = reel[i];
                    if (!iconSet.Contains(icon))
                    {
                        // Next's upper bound is exclusive, so the index runs 0..Count-1. A reel
                        // [3, 99] with set {3, 5} keeps 3 and turns 99 into 3 or 5.
                        reel[i] = iconSet[random.Next(0, iconSet.Count)];
                    }
                }
            }
        }
    }
}
