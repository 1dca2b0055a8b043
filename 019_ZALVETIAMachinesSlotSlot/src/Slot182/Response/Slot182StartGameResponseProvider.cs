/*
 * Converts the start-game response in the shared way, then replaces every mystery icon in the
 * initial reels with a random common icon id from the config. The first screen therefore shows no
 * mystery symbols.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot182;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot182.Response
{
    internal class Slot182StartGameResponseProvider : StartGameResponseProvider
    {
        private readonly Slot182Config _slotConfig;

        public Slot182StartGameResponseProvider(Slot182Config slotConfig)
        {
            _slotConfig = slotConfig;
        }

        public override ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse ConvertObject(
            StartGameResponse gameResponse)
        {
            var response = base.ConvertObject(gameResponse);
            // The reels are changed in place on the converted response, after the base conversion
            // has filled them.
            FilterReels(response.InitialReels, Slot182Constants.MysteryIconId);
            return response;
        }

        protected void FilterReels(List<List<int>> reels, int iconId)
        {
            var random = new Random();

            foreach (var reel in reels)
            {
                for (var i = 0; i < reel.Count; i++)
                {
                    var reelItem = reel[i];
                    if (iconId == reelItem)
                    {
                        // Random.Next excludes its upper bound, so the value runs from
                        // FirstCommonIconId to LastCommonIconId - 1; for example, bounds 4 and 12
                        // give 4 through 11.
                        reel[i] = random.Next(_slotConfig.FirstCommonIconId, _slotConfig.LastCommonIconId);
                    }
                }
            }
        }
    }
}
