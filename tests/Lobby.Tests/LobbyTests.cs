using System.Linq;
using Newtonsoft.Json;
using Slots.Common.API.Model.LobbyService.Games;
using ZALVETIA.Common.Model.Plugins;

namespace Lobby.Tests
{
    public class LobbyTests
    {
        private const string GamesInfoJson = @"{ ""gameType"": { ""gameSubTypes"": [
            { ""gameSubTypeId"": 101, ""assetId"": 5001, ""levelTypeId"": 1, ""featureGame"": true },
            { ""gameSubTypeId"": 102, ""assetId"": 5002, ""levelTypeId"": 12, ""newGame"": true },
            { ""gameSubTypeId"": 103, ""levelTypeId"": 1, ""upcomming"": true },
            { ""gameSubTypeId"": 104, ""levelTypeId"": 3, ""maintenanceMode"": true, ""vipEnabled"": true } ] } }";

        [Fact]
        public void TheLobbyListsTheMachinesThatTheGamesInfoNames()
        {
            var plugins = new PluginsManager { UserLevel = 5 };
            Assert.Empty(plugins.Games);

            Assert.True(plugins.SetGamesInfo(JsonConvert.DeserializeObject<GetGamesInfoResponse>(GamesInfoJson)));

            Assert.Equal(new[] { 101, 102, 103, 104 }, plugins.Games.Select(g => g.gameSubTypeId));
            Assert.Equal(101, plugins.GetFeaturedMachine().gameSubTypeId);
            Assert.Equal(104, plugins.GetEliteMachine().gameSubTypeId);
            Assert.Equal(new[] { 101, 102 }, plugins.Games.Where(plugins.IsAvailable).Select(g => g.gameSubTypeId));
            Assert.False(plugins.IsLocked(101));
            Assert.True(plugins.IsLocked(102));
            Assert.True(plugins.IsLocked(999));
            Assert.False(plugins.IsGameSupported(999));

            plugins.UserLevel = 12;
            Assert.False(plugins.IsLocked(102));
            Assert.False(plugins.SetGamesInfo(new GetGamesInfoResponse()));
            Assert.Equal(4, plugins.Games.Count);
        }
    }
}
