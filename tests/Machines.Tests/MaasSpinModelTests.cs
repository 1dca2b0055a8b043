/*
 * Feeds hand-built MAAS spin, start and free-spin models, and JSON answers read with Newtonsoft,
 * through each machine's route and response providers, then asserts what the reels are given. Each
 * test builds its providers directly with fresh collaborators. Several tests convert a model,
 * change one field of the same model and convert again, to show which field decides a flag. The
 * 442 sticky test also hands a 16-engine stub (the nested Engines class) to the multi-engine
 * helper, so a cell's position picks the engine index behind the icon drawn there.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.MultiEngineHelper;
using ZALVETIA.Machines.Shared.Slot.MegaWays.Api;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot355.Providers.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot336.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers.BoostFeature;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot424.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using ZALVETIA.Machines.Slot.Slot.Slot442.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Spin;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Provider;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
using ZALVETIA.Machines.Slot.Slot.Slot417.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot417.Providers.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot417.Providers.FreeSpins;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Providers;
using Slots.Common;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using ReelEngine = ZALVETIA.Machines.Core.ReelEngine;

namespace Machines.Tests
{
    /// <summary>
    /// The MAAS machines' spin models as the spin responses the reels play: the re-spins running win over the ones an
    /// answer awards, free spins begin when their counter is full or more are won, and 450's wheel is a bonus; 442's
    /// sticky icons are drawn by the engines of their cells; 424's spin answer gives its ways, boost and sticky icons, and its
    /// start none of the re-spins where their counter list is empty; 417's free spins that begin on its last re-spin wait for
    /// the re-spins' end as a scatter, its start with an empty re-spin counter list has no re-spins and its free-spin answer
    /// without an accumulated win wins nothing.
    /// </summary>
    public class MaasSpinModelTests
    {
        [Fact]
        public void Slot442sRunningReSpinsWinOverTheAwardAndFreeSpinsBeginFullOrRetriggered()
        {
            var provider = new Slot442MaasSpinResponseProvider();
            // Both sources of re-spins are set: an award (mode 1, 3 spins) and a running counter
            // (id 2, 2 of 3 left). The free-spin counter is full at 10 of 10.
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

            // The running counter wins: its id and amounts come out as mode 2, count 2, total 3,
            // and the award's mode 1 is not used.
            var running = provider.ConvertObject(model);
            Assert.Equal((2, 2, 3), (running.ReSpinModeId, running.ReSpinCount, running.TotalReSpins));
            // A full free-spin counter (current equals total) makes this a free-spin start, and it
            // is flagged as a scatter as well.
            Assert.True(running.FreeSpins.IsBegin && running.IsScatter);

            // With no counter, the award alone gives mode 1 and count 3. At 7 of 10 the counter is
            // no longer full, so IsBegin turns false.
            model.Respins = null;
            model.CurrentFreeSpinCount = 7;
            var awarded = provider.ConvertObject(model);
            Assert.Equal((1, 3), (awarded.ReSpinModeId, awarded.ReSpinCount));
            Assert.False(awarded.FreeSpins.IsBegin);

            // Five newly won free spins start free spins again even at 7 of 10, which is the
            // retrigger case.
            model.NewFreeSpinCount = 5;
            Assert.True(provider.ConvertObject(model).FreeSpins.IsBegin);
        }

        [Fact]
        public void Slot417sFreeSpinsBegunOnTheLastReSpinAreAScatter()
        {
            var provider = new Slot417MaasSpinResponseProvider(new JackpotFeatureProvider());
            // Free spins are full (8 of 8) while the re-spin counter still has 1 of 3 left to
            // play.
            var model = new Slot417MaasSpinModel
            {
                ViewReels = new List<List<int>>(),
                WinLines = new List<Line>(),
                IsAnyFreeSpins = true,
                CurrentFreeSpinCount = 8,
                TotalFreeSpinCount = 8,
                Respins = new Slot417RespinsCounterDto { Counters = new List<Slot417CounterInfo> { new Slot417CounterInfo { Id = 1, CurrentAmount = 1, TotalAmount = 3 } } },
            };

            Assert.False(provider.ConvertObject(model).IsScatter);

            // At 0 left this is the last re-spin. The counter's id 1 and total 3 still come
            // through, and now the begun free spins show as a scatter.
            model.Respins.Counters[0].CurrentAmount = 0;
            var last = provider.ConvertObject(model);
            Assert.Equal((1, 0, 3), (last.ReSpinModeId, last.ReSpinCount, last.TotalReSpins));
            Assert.True(last.IsScatter);
        }

        [Fact]
        public void Slot417sStartWithAnEmptyReSpinCounterListHasNoReSpins()
        {
            var provider = new Slot417StartGameResponseProvider(new GameSession(), new JackpotFeatureProvider());
            var start = provider.ConvertObject(new Slot417MaasStartGameModel
            {
                Bets = new List<long> { 100 },
                LastBet = 100,
                Respins = new Slot417RespinsCounterDto { Counters = new List<Slot417CounterInfo>() },
            });

            // An empty counter list gives 0 for mode, total and count, the same as having no
            // re-spins; note that this tuple lists mode, total, count.
            Assert.Equal((0, 0, 0), (start.lastSpinResult.reSpinModeId, start.lastSpinResult.totalReSpins, start.lastSpinResult.reSpinCount));
        }

        [Fact]
        public void Slot417sFreeSpinAnswerWithoutAnAccumulatedWinWinsNothing()
        {
            var route = new Slot417MaasFreeSpinRouteProvider(new ViewReelsProvider(), new WinLinesProvider(new WinLinesBuilder()),
                new PersonalJackpotPrizePoolProvider(), new AwardZoneProvider(), new PersonalJackpotProvider());
            // The answer carries a one-reel field, no win type, a next route of free spin and 3 of
            // 5 free spins, with no win info and no accumulated win.
            var answer = JsonConvert.DeserializeObject<Slot417MaasFreeSpinResponse>("{\"GameField\": {\"Reels\": [[1, 2, 3]]},"
                + " \"WinType\": {\"WinType\": \"NONE\"}, \"Route\": {\"Next\": \"freeSpin\"}, \"FreeSpins\": {\"CurrentFreeSpinAmount\": 3, \"TotalFreeSpinAmount\": 5}}");

            var model = route.ConvertObject(answer);

            // The absent win fields leave both WinAmount and FreeSpinAccumulatedWin at 0, while
            // CurrentFreeSpinAmount 3 becomes CurrentFreeSpinCount.
            Assert.Equal((0L, 0L, 3), (model.WinAmount, model.FreeSpinAccumulatedWin, model.CurrentFreeSpinCount));
        }

        [Fact]
        public void Slot442sStickyIconsAndTheirValuesAreDrawnByTheirCellsEngines()
        {
            // Its engines: the whole area's, then one a cell (5 reels, 3 lines), row by row.
            var engines = new Engines();
            // The list holds 16 null entries: one for the whole area plus 5 × 3 = 15 cells.
            engines.ReelEngines.AddRange(new ReelEngine[16]);
            var helper = new DefaultMultiReelEngineHelper(engines, 5, 3);
            var config = new Slot442MainConfig();
            // Icon 12 is marked sticky, with replacement base 100.
            config.Load(JObject.Parse("{\"StickyConfig\": {\"StickyIconsReplacement\": {\"12\": 100}}}"));
            var reels = Enumerable.Range(0, 5).Select(reel => new List<int> { 1, 1, 1 }).ToList();
            reels[2][1] = 12;

            // CreateModel runs on the raw reels, before Modify, yet the assertion below expects
            // 108 for cell_2_1. So it resolves the sticky replacement itself, and cell_0_0 keeps
            // icon 1.
            var values = new Slot442IconValuesProvider(helper, config).CreateModel(new List<Slot442IconValueDto>
            {
                new Slot442IconValueDto { Position = "cell_2_1", Value = 5 },
                new Slot442IconValueDto { Position = "cell_0_0", Value = 2 },
            }, reels);
            new Slot442RespinViewReelsModifier(config.StickyConfig.StickyIconsReplacement, helper).Modify(reels);

            // Reel 2, line 1 is the 8th cell's engine (after the area's): its sticky icon is 8 + 100.
            Assert.Equal(108, reels[2][1]);
            // The values keep the order they were given in: the sticky cell's 108 first, then the
            // plain cell's 1.
            Assert.Equal(new[] { 108, 1 }, values.Select(value => value.IconIndex.DrawableIndex));
        }

        [Fact]
        public void Slot424sSpinAnswerGivesItsWaysBoostAndStickyIconsAndItsReSpinsRunOnTheResponse()
        {
            var holder = new Slot424RespinStickyIconsHolder();
            var route = new Slot424MaasSpinRouteProvider(new WaysCountConvertor(), new ViewReelsProvider(), new MilestoneStateProvider(),
                new Slot424MultiplierConvertor(), new WinLinesProvider(new WinLinesBuilder()), new Slot355NewStickyIconsProvider(), holder,
                new MilestoneUpdateProvider());
            // Its field row by row (two rows of three reels), as the server deals it.
            var answer = JsonConvert.DeserializeObject<Slot424MaasSpinResponse>("{\"GameField\": {\"Reels\": [[1, 2, 3], [4, 5, 6]]},"
                + " \"WinInfo\": {\"WinAmount\": 40}, \"WinType\": {\"WinType\": \"NONE\"}, \"Route\": {\"Next\": \"reSpin\"},"
                + " \"UserBalance\": {\"BalanceInCoins\": 900}, \"ReSpins\": {\"Counters\": [{\"CurrentAmount\": 3, \"TotalAmount\": 3}]},"
                + " \"NewStickyIcons\": {\"Positions\": [\"1,2\"]}, \"BoostFeature\": {\"Multipliers\": [{\"Position\": \"x_2_1\", \"Value\": 3}]},"
                + " \"WayCountsInfo\": {\"IconsCountByReelPosition\": {\"0\": 2, \"1\": 2, \"2\": 4}}}");

            var model = route.ConvertObject(answer);
            // The response provider takes the converted model: the 3-of-3 counter gives
            // ReSpinCount and TotalReSpins of 3, and WinInfo's 40 gives WinAmount.
            var response = new Slot424MaasSpinResponseProvider().ConvertObject(model);

            Assert.Equal(new List<int> { 4, 5, 6 }, model.ViewReels.Select(reel => reel[1]).ToList());
            Assert.Equal(4, model.WaysCountInfoModel.IconsCountByReelPosition[2]);
            // The boost's multiplier stands on reel 2, line 1 (icon 6).
            var multiplier = model.BoostFeatureModel.MultiplierItems.Single();
            Assert.Equal((2, 1, 6, 3), (multiplier.IconIndex.Reel, multiplier.IconIndex.Line, multiplier.IconIndex.DrawableIndex, multiplier.Value));
            // The one new sticky position, 1,2, ends up in the holder as a single icon.
            Assert.Single(holder.GetStickyIcons());
            Assert.Equal(3, response.ReSpinCount);
            Assert.Equal(3, response.TotalReSpins);
            Assert.Equal(40, response.WinAmount);
        }

        [Fact]
        public void Slot424sStartWithAnEmptyReSpinsCounterListGivesNoReSpins()
        {
            // Besides the empty counter list, the model carries an empty jackpot list of 336's
            // type.
            var start = new Slot424StartGameResponseProvider(new Slots.Common.GameSession()).ConvertObject(new Slot424MaasStartGameModel
            {
                Bets = new List<long> { 100 },
                LastBet = 100,
                Jackpots = new Slot336MaasJackpots { JackpotsInfo = new List<Slot336MaasJackpotInfo>() },
                Respins = new Slot424RespinsCounterDto { Counters = new List<Slot424CounterInfo>() },
            });

            Assert.Equal((0, 0, 0), (start.lastSpinResult.reSpinModeId, start.lastSpinResult.totalReSpins, start.lastSpinResult.reSpinCount));
        }

        /// <summary>
        /// A stub multi-engine: a list the test fills, engine 0 always active, and an update that
        /// does nothing.
        /// </summary>
        private sealed class Engines : IMultiReelEngine
        {
            public List<ReelEngine> ReelEngines { get; } = new List<ReelEngine>();
            public int GetActiveEngineIndex() => 0;
            public void Update(GameTime gameTime) { }
        }

        [Fact]
        public void Slot450sWheelIsABonusAndWonFreeSpinsAScatter()
        {
            var provider = new Slot450MaasSpinResponseProvider();
            // With no wheel and no new free spins, the answer is neither a bonus nor a scatter.
            var model = new Slot450MaasSpinModel { ViewReels = new List<List<int>>(), WinLines = new List<Line>() };
            var plain = provider.ConvertObject(model);
            Assert.False(plain.IsBonus || plain.IsScatter);

            // Setting a wheel and 8 newly won free spins turns both flags on.
            model.Wheel = new Slot450WheelModel();
            model.NewFreeSpinCount = 8;
            var bonus = provider.ConvertObject(model);
            Assert.True(bonus.IsBonus && bonus.IsScatter);
        }
    }
}
