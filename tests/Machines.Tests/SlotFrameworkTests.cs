/*
 * Tests single slot framework pieces directly, without a container: SlotStateProvider's event
 * order, the respin and free-spin transitions' EventTest against a ResponseHolder, JsonUtils'
 * defaults, and Slot122's anticipation counting across two engines. The transitions get a
 * ResponseHolder whose PreviousResponse the tests set by hand. Each test builds its own instances,
 * so no state is shared between tests.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.RespinsSlot;
using ZALVETIA.Machines.Slot.SlotCommon.Slot122;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;

namespace Machines.Tests
{
    public class SlotFrameworkTests
    {
        [Fact]
        public void SlotStateTellsRegularFreeSpinsAndAutoSpinsInOrder()
        {
            var state = new SlotStateProvider();
            var told = new List<string>();
            state.StartGeneralFreeSpins += r => told.Add("start general");
            state.StartFreeSpins += r => told.Add("start");
            state.BeforeStopFreeSpins += r => told.Add("before stop");
            state.StopFreeSpins += r => told.Add("stop");
            state.StopGeneralFreeSpins += r => told.Add("stop general");
            state.StartAutospins += () => told.Add("auto");
            state.StopAutospins += () => told.Add("auto end");

            // Regular free spins tell both the general and the specific start; the first
            // EndFreeSpins then tells before stop, stop and stop general.
            state.BeginFreeSpins(null, true);
            Assert.True(state.IsRegularFreespins);
            state.EndFreeSpins(null);
            // A second end with no free spins running adds nothing to the list.
            state.EndFreeSpins(null);
            // Non-regular free spins tell only the general start and, at their end, only the
            // general stop.
            state.BeginFreeSpins(null, false);
            state.EndFreeSpins(null);
            state.SetAutospins(true);
            // Turning autospins on while they are already on tells nothing again, so the list has
            // one auto before auto end.
            state.SetAutospins(true);
            state.SetAutospins(false);

            Assert.Equal(new[] { "start general", "start", "before stop", "stop", "stop general",
                "start general", "stop general", "auto", "auto end" }, told);
            Assert.False(state.IsFreespins);
        }

        [Fact]
        public void RespinTransitionsTellBeginningGoingOnAndEnd()
        {
            var holder = new ResponseHolder<SpinResponse>();
            var begin = new StopToBeginRespins<SpinResponse>(null, holder);
            var goOn = new MakeRequestToStopRespins<SpinResponse>(null, holder);
            var end = new StopToEndRespins<SpinResponse>(null, holder);

            // Each transition compares the event's response with the holder's previous one:
            // previous 0 and current 3 begins respins and does not count as going on.
            holder.PreviousResponse = Response(0);
            var first = new ResponseEvent<SpinResponse>(Response(3));
            Assert.True(begin.EventTest(first));
            Assert.False(goOn.EventTest(first));

            // From 3 to 2 respins the series goes on, and neither begins nor ends.
            holder.PreviousResponse = Response(3);
            var next = new ResponseEvent<SpinResponse>(Response(2));
            Assert.False(begin.EventTest(next));
            Assert.True(goOn.EventTest(next));
            Assert.False(end.EventTest(next));

            // From 1 to 0 the series ends; here a scatter response with 3 respins does not begin
            // one.
            holder.PreviousResponse = Response(1);
            Assert.True(end.EventTest(new ResponseEvent<SpinResponse>(Response(0))));
            Assert.False(begin.EventTest(new ResponseEvent<SpinResponse>(Response(3, scatter: true))));
        }

        [Fact]
        public void AFreeSpinWithABonusOrAScatterLeavesTheRequestByTheirTransitions()
        {
            var holder = new ResponseHolder<SpinResponse>();
            var freeSpin = new MakeRequestToStopFreeSpin<SpinResponse>(null, holder);
            // Previous 3 free spins, current 2: a plain response passes this transition, while
            // IsBonus or IsScatter on the same count makes it answer false.
            holder.PreviousResponse = new SpinResponse { FreeSpins = new FreeSpin { Count = 3 } };

            Assert.True(freeSpin.EventTest(new ResponseEvent<SpinResponse>(new SpinResponse { FreeSpins = new FreeSpin { Count = 2 } })));
            Assert.False(freeSpin.EventTest(new ResponseEvent<SpinResponse>(new SpinResponse { IsBonus = true, FreeSpins = new FreeSpin { Count = 2 } })));
            Assert.False(freeSpin.EventTest(new ResponseEvent<SpinResponse>(new SpinResponse { IsScatter = true, FreeSpins = new FreeSpin { Count = 2 } })));
        }

        [Fact]
        public void ConfigValuesFallBackToTheirDefaults()
        {
            var json = JObject.Parse("{\"reels\":5,\"delay\":null,\"icons\":[1,2],\"LandingIcons\":{\"Wild\":[0,2]}}");

            Assert.Equal(5, JsonUtils.ReadInt(json, "reels", 3));
            // A null value counts as missing, so the default 2.5 comes back.
            Assert.Equal(2.5f, JsonUtils.ReadFloat(json, "delay", 2.5f));
            Assert.Equal(new[] { 1, 2 }, JsonUtils.ReadArray<int>(json, "icons"));
            // A missing key gives null without a factory and the factory's array with one; the
            // dictionary's keys are parsed by enum name.
            Assert.Null(JsonUtils.ReadArray<int>(json, "missing"));
            Assert.Equal(new[] { 7 }, JsonUtils.ReadArray(json, "missing", () => new[] { 7 }));
            Assert.Equal(new[] { 0, 2 }, JsonUtils.ReadDictionary<LandingIconType, IList<int>>(json, "LandingIcons")[LandingIconType.Wild]);
        }

        [Fact]
        public void Slot122AnticipationCountsItsOneScatterOverBothEngines()
        {
            // Two engines, each anticipating one scatter (1) on its reels 0, 2 and 4.
            var configs = Enumerable.Range(0, 2).Select(engine =>
            {
                var config = new ReelsEngineConfig();
                // Each engine anticipates icon 1 on reels 0, 2 and 4, with minIconsForWin 3.
                config.Load(JObject.Parse("{\"anticipationConfig\": {\"anticipationIcons\": [1], \"anticipationReels\": [[0, 2, 4]], \"minIconsForWin\": [3]}}"));
                return (IGameConfig)config;
            }).ToList().AsReadOnly();
            var anticipation = new Slot122AnticipationParameter(1);
            anticipation.InitTotalSuccessAttempts(configs);

            // The first engine shows the scatter on its reels 0 and 2: the second engine's first reel counts both.
            var view = new List<List<int>> { new() { 1, 5, 6 }, new() { 5, 6, 7 }, new() { 6, 1, 7 }, new() { 5, 6, 7 }, new() { 5, 6, 7 } };
            // Counts the first engine's view, five reel lists of three rows, where icon 1 sits in
            // reel 0 and reel 2.
            anticipation.SetTottalSuccessAttempts(0, view, configs[0].AnticipationConfig);

            Assert.Equal(new[] { 2 }, anticipation.GetSuccessAttempts(1, 0));
        }

        private static SpinResponse Response(int respins, bool scatter = false)
        {
            // FreeSpins is set to an empty FreeSpin, so every response built here carries a
            // free-spin object and only the respin count and scatter flag vary.
            return new SpinResponse { ReSpinCount = respins, IsScatter = scatter, FreeSpins = new FreeSpin() };
        }
    }
}
