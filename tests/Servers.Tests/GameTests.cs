using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Slots.Common.API.Model.LobbyService.Games;
using Slots.Common.API.Model.Machine;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;
using StandIns;
using ZALVETIA.Common.Model.Plugins;

namespace Servers.Tests
{
    public class GameTests
    {
        [Fact]
        public async Task TheLobbyListsTheServersMachinesAndAMachineStartsSpinsAndWinsFreeSpins()
        {
            await using var server = await GameServer.StartAsync(0, 101, 102);
            using var http = new HttpClient();
            var plugins = new PluginsManager { UserLevel = 1 };
            Assert.True(plugins.SetGamesInfo(JsonConvert.DeserializeObject<GetGamesInfoResponse>(await http.GetStringAsync(server.Url + "/lobby/games"))));
            // With UserLevel 1 both machines must be available, in the order they were given to
            // the server.
            Assert.Equal(new[] { 101, 102 }, plugins.Games.Where(plugins.IsAvailable).Select(g => g.gameSubTypeId));

            IGameService game = new GameService(server.Url, () => new HttpClient());
            var start = await game.StartGameAsync(101);
            // reelsToSpin holds rows with one value per reel. Collecting column reel for reels 0
            // to 4 rebuilds each reel's strip to compare with the server's configured Reels.
            Assert.Equal(server.Configuration(101).Reels, Enumerable.Range(0, 5).Select(reel => start.reelsToSpin.Select(row => row[reel]).ToList()));
            var bet = start.gameFeatures.First(f => f.type == "Bet");

            // Cheat.Line forces a line win, and line index 1 must be among the win lines.
            var won = (await game.SpinAsync<SpinResult>(101, bet.id, (long)bet.value, start.linesCount, null, ApiRequest.Cheat.Line)).spinResult.ToSpinResponse();
            var line = Assert.Single(won.WinLines, l => l.LineIndex == 1);
            var reels = won.ViewReels.Count;
            // IconsIndexes are flat positions: with R reels, p % R is the reel and p / R the row,
            // so with 5 reels position 7 is reel 2, row 1. Every position on the winning line must
            // show the same icon.
            Assert.Single(line.IconsIndexes.Select(p => won.ViewReels[p % reels][p / reels]).Distinct());
            // The spin's total must equal the sum of its line wins exactly.
            Assert.Equal(won.WinLines.Sum(l => l.WinAmount), won.WinAmount);

            var scatter = (await game.SpinAsync<SpinResult>(101, bet.id, (long)bet.value, start.linesCount, null, ApiRequest.Cheat.FreeSpin)).spinResult.ToSpinResponse();
            Assert.True(scatter.FreeSpins.IsBegin);
            Assert.Equal(10, scatter.FreeSpins.Count);
            var balance = server.Balance;
            var free = (await game.SpinAsync<SpinResult>(101, bet.id, (long)bet.value, start.linesCount, null, ApiRequest.Cheat.None)).spinResult;
            // The first free spin uses one of the ten, leaving 9. If it also lands a scatter, ten
            // more are added, giving 19.
            Assert.Equal(free.scatter ? 19 : 9, free.freeSpins);
            // The balance is captured before the spin and must rise by exactly the spin's win, so
            // nothing is deducted for a free spin.
            Assert.Equal(balance + free.winAmount, server.Balance);
            // StateAsync must report the same view reels as the spin just played.
            Assert.Equal(free.viewReels, (await game.StateAsync(101)).lastSpinResult.viewReels);
            // Pick 1 of the scatter mini-game must offer three possible wins.
            var pick = await game.BonusAsync<ScatterMiniGameMessage>(1, 101);
            Assert.Equal(3, pick.possibleWins.Count);
        }

        [Fact]
        public async Task AnUnknownBetIsRefusedAndABonusIsPlayedOnceWon()
        {
            await using var server = await GameServer.StartAsync(0, 101);
            IGameService game = new GameService(server.Url, () => new HttpClient());
            var start = await game.StartGameAsync(101);
            var bet = start.gameFeatures.First(f => f.type == "Bet");

            // One more than the offered bet value is not a bet the server knows, so the spin is
            // refused.
            await Assert.ThrowsAsync<HttpRequestException>(() => game.SpinAsync<SpinResult>(101, bet.id, (long)bet.value + 1, 1, null, ApiRequest.Cheat.None));
            // A bonus pick with no bonus won yet is refused as well.
            await Assert.ThrowsAsync<HttpRequestException>(() => game.BonusAsync<BonusLevelResponse>(0, 101));

            Assert.True((await game.SpinAsync<SpinResult>(101, bet.id, (long)bet.value, 1, null, ApiRequest.Cheat.Bonus)).spinResult.bonus);
            var bonus = await game.BonusAsync<BonusLevelResponse>(2, 101);
            // The first argument is the pick, so picking 2 wins values[2].
            Assert.Equal(bonus.values[2], bonus.amount);
            // A single pick completes the bonus game.
            Assert.True((await game.StateAsync(101)).bonusGameCompleted);
        }
    }
}
