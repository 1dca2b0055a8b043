/*
 * Starts a local game server for machine 101, calls it through GameService, and converts its
 * start, spin and state answers into the reels engine's types. The test checks the paytable keys,
 * win lines that add up to the win amount, the bet id, and a bonus spin's reels coming back from
 * the state call.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;
using StandIns;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ServerStart = Slots.Common.API.Model.Machine.StartGameResponse;
using StartGameResponse = ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse;

namespace Machines.Tests
{
    public class ResponseConverterTests
    {
        [Fact]
        public async Task TheServersStartSpinAndStateAnswersTurnIntoTheReelsEnginesResponses()
        {
            await using var server = await GameServer.StartAsync(0, 101);
            IGameService game = new GameService(server.Url, () => new HttpClient());
            var converter = new ResponseConverter(new NetAPIProviderFactory());

            var start = converter.Convert<ServerStart, StartGameResponse>(await game.StartGameAsync(101));
            // Both key sets are sorted first, so the order the dictionaries list them in does not
            // matter.
            Assert.Equal(server.Configuration(101).Prizes.Keys.OrderBy(k => k), start.Paytable.Keys.OrderBy(k => k));
            Assert.False(start.HasBonus);
            var bet = start.GameFeatures.First(f => f.Type == GameFeatureType.Bet);

            var won = converter.Convert<SpinGameResponse, SpinResponse>(
                await game.SpinAsync<SpinResult>(101, bet.Id, (long)bet.Value, start.LinesCount, null, ApiRequest.Cheat.Line));
            Assert.Contains(won.WinLines, line => line.LineIndex == 1);
            Assert.Equal(won.WinLines.Sum(line => line.WinAmount), won.WinAmount);
            Assert.Equal(bet.Id, won.Bet.Id);

            var bonus = converter.Convert<SpinGameResponse, SpinResponse>(
                await game.SpinAsync<SpinResult>(101, bet.Id, (long)bet.Value, start.LinesCount, null, ApiRequest.Cheat.Bonus));
            // Asked after the bonus spin, the state call returns a start-shaped answer that still
            // holds the bonus and the same view reels.
            var restored = converter.Convert<ServerStart, StartGameResponse>(await game.StateAsync(101));
            Assert.True(bonus.IsBonus);
            Assert.True(restored.HasBonus);
            Assert.Equal(bonus.ViewReels, restored.ViewReels);
        }
    }
}
