/*
 * Checks that 424's ways count is the product of the icon counts on each reel. Two writable
 * providers stand in for the start and spin sources. The data provider keeps the count it first
 * took until Reset, after which it reads the spin's counts.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.MegaWays.Api.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.MegaWays;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;

namespace Machines.Tests
{
    /// <summary>
    /// 424's ways: the product of the icons on each reel of the last spin (the start's before one), kept for the spin
    /// until the stop resets them.
    /// </summary>
    public class MegaWaysTests
    {
        [Fact]
        public void The_ways_are_the_icons_on_each_reel_multiplied_and_taken_anew_after_a_reset()
        {
            var start = new WritableResponseProvider<Slot424MaasStartGameModel>();
            var spin = new WritableResponseProvider<Slot424MaasSpinModel>();
            var ways = new Slot424MegaWaysDataProvider(spin, start);
            start.PushNext(new Slot424MaasStartGameModel { WaysCountInfoModel = Ways(2, 3, 4) });
            // From the start model, 2 × 3 × 4 = 24.
            Assert.Equal(24, ways.GetMegaWaysCount());

            spin.PushNext(new Slot424MaasSpinModel { WaysCountInfoModel = Ways(7, 7, 7, 7, 7, 7) });
            // A pushed spin leaves the kept 24 unchanged; only after Reset does it give six reels
            // of 7, that is 7^6 = 117649.
            Assert.Equal(24, ways.GetMegaWaysCount());
            ways.Reset();
            Assert.Equal(117649, ways.GetMegaWaysCount());
        }

        /// <summary>
        /// Builds a ways model keyed by reel index from 0, one entry for each count given.
        /// </summary>
        private static WaysCountInfoModel Ways(params int[] icons)
        {
            var model = new WaysCountInfoModel { IconsCountByReelPosition = new Dictionary<int, int>() };
            for (var reel = 0; reel < icons.Length; reel++)
            {
                model.IconsCountByReelPosition[reel] = icons[reel];
            }

            return model;
        }
    }
}
