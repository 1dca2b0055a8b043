using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using ZALVETIA.Machines.Slot.Slot.Slot442.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Spin;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace Machines.Tests
{
    /// <summary>
    /// The MAAS machines' spin models as the spin responses the reels play: the re-spins running win over the ones an
    /// answer awards, free spins begin when their counter is full or more are won, and 450's wheel is a bonus.
    /// </summary>
    public class MaasSpinModelTests
    {
        [Fact]
        public void Slot442sRunningReSpinsWinOverTheAwardAndFreeSpinsBeginFullOrRetriggered()
        {
            var provider = new Slot442MaasSpinResponseProvider();
            var model = new Slot442MaasSpinModel
            {
                ViewReels = new List<List<int>> { new List<int> { 1, 2, 3 } },
                WinLines = new List<Line>(),
                IsAnyFreeSpins = true,
                CurrentFreeSpinCount = 10,
                TotalFreeSpinCount = 10,
                RespinsWon = new Slot442RespinsWonDto { Rewards = new List<Slot442ReSpinsReward> { new Slot442ReSpinsReward { ModeId = 1, Amount = 3 } } },
                Respins = new Slot442RespinsCounterDto { Counters = new List<Slot442CounterInfo> { new Slot442CounterInfo { Id = 2, CurrentAmount = 2, TotalAmount = 3 } } },
            };

            var running = provider.ConvertObject(model);
            Assert.Equal((2, 2, 3), (running.ReSpinModeId, running.ReSpinCount, running.TotalReSpins));
            Assert.True(running.FreeSpins.IsBegin && running.IsScatter);

            model.Respins = null;
            model.CurrentFreeSpinCount = 7;
            var awarded = provider.ConvertObject(model);
            Assert.Equal((1, 3), (awarded.ReSpinModeId, awarded.ReSpinCount));
            Assert.False(awarded.FreeSpins.IsBegin);

            model.NewFreeSpinCount = 5;
            Assert.True(provider.ConvertObject(model).FreeSpins.IsBegin);
        }

        [Fact]
        public void Slot450sWheelIsABonusAndWonFreeSpinsAScatter()
        {
            var provider = new Slot450MaasSpinResponseProvider();
            var model = new Slot450MaasSpinModel { ViewReels = new List<List<int>>(), WinLines = new List<Line>() };
            var plain = provider.ConvertObject(model);
            Assert.False(plain.IsBonus || plain.IsScatter);

            model.Wheel = new Slot450WheelModel();
            model.NewFreeSpinCount = 8;
            var bonus = provider.ConvertObject(model);
            Assert.True(bonus.IsBonus && bonus.IsScatter);
        }
    }
}
