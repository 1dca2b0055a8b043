using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Slots.Common.API.Abstract;
using Slots.Common.API.Infra.Communicators;
using Slots.Common.API.RequestConveyor;
using Slots.Common.Network;
using StandIns;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.UserStatus;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Maas.Services;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;

namespace Machines.Tests
{
    /// <summary>
    /// A MAAS machine's calls as its API makes them (routes under the slot's id, sent through the
    /// session's request conveyor) against the stand-in server: a spin at the token the bet service
    /// gives a bet, its answer read as the route's model and its combinations as the engine's win
    /// lines; the same request GUID again is answered alike and charged once; an unknown token is
    /// refused.
    /// </summary>
    public class MaasApiTests
    {
        [Fact]
        public async Task ASpinAtABetsTokenIsChargedOnceAndAnswersTheFieldAndItsWinLines()
        {
            const int machine = 421;
            await using var server = await GameServer.StartAsync(0, machine);
            var configuration = server.Configuration(machine);
            var conveyor = new RequestConveyorWithSessionCheck(server.Url, () => new HttpClient());
            var bets = new MaasBetService(conveyor, new CurrentSlotIdStorage(machine));
            var api = new SpinApi(conveyor, machine);

            var start = await api.StartGameAsync();
            // Token for the second configured bet; the balance check below uses the same index.
            var token = await bets.GetBetTokenAsync(configuration.Bets[1]);
            // One GUID for both spins, so the second spin repeats the first request.
            var guid = Guid.NewGuid().ToString();
            var spin = await api.SpinAsync(token, guid);
            var again = await api.SpinAsync(token, guid);

            Assert.Equal("spin", start.Route.Next);
            // The start answers the bets as the bets route does (the machines' starts read them there).
            Assert.Equal(configuration.Bets, start.Bets.Bets.Keys.Select(long.Parse));
            Assert.Equal(configuration.Rows, spin.GameField.Reels.Count);
            // Charged once: the starting balance minus one bet plus one win, even though the spin
            // was sent twice.
            Assert.Equal(GameServer.StartingBalance - configuration.Bets[1] + spin.WinInfo.WinAmount, server.Balance);
            Assert.Equal(server.Balance, spin.UserBalance.BalanceInCoins);
            var lines = new WinLinesProvider(new WinLinesBuilder()).ConvertObject(spin.Combinations);
            Assert.Equal(spin.WinInfo.WinAmount, lines.Sum(line => line.WinAmount));
            // Each free-spin trigger is expected to come out as one scatter line; a null trigger
            // counts as none.
            Assert.Equal(spin.Combinations.Payload.FreeSpinTrigger?.Count ?? 0, lines.Count(line => line.IsScatter));
            // Flat icon indexes must fall inside the field; for instance, 5 reels of 3 rows give 0
            // to 14.
            Assert.All(lines.SelectMany(line => line.IconsIndexes), index => Assert.InRange(index, 0, configuration.Reels.Count * configuration.Rows - 1));
            // The repeat is answered with the same JSON as the first spin.
            Assert.Equal(JsonConvert.SerializeObject(spin), JsonConvert.SerializeObject(again));
            Assert.Equal(spin.UserBalance.BalanceInCoins, server.Balance);
            // An unknown token makes the request fail with HttpRequestException.
            await Assert.ThrowsAsync<HttpRequestException>(() => api.SpinAsync("unknown", Guid.NewGuid().ToString()));
        }

        [Fact]
        public async Task A455BonusPickSendsThePickedItemWithItsRequestGuid()
        {
            var conveyor = new BodyConveyor();
            var api = new ZALVETIA.Machines.Slot.Slot.Slot455.Api.Slot455MaasApi(conveyor, new CurrentSlotIdStorage(455),
                new ZALVETIA.Machines.Shared.SharedServices.SlotSharedDataStorage());

            await api.PlayBonusAsync(3, "guid");

            Assert.Equal(3, (int)conveyor.Body["choice"]);
            Assert.Equal("guid", (string)conveyor.Body["requestGUID"]);
        }

        /// <summary>Keeps the body a request would post (as its serializer writes it) and answers nothing.</summary>
        private sealed class BodyConveyor : IRequestConveyorWithSessionCheck
        {
            public Newtonsoft.Json.Linq.JObject Body;

            public Task<T> MakeRequestAsync<T>(ApiCommunication.Network.RpcAddress address, Func<object> requestFactory,
                Func<object, string> serializer = null, string contentType = null)
            {
                // Serializes the request with the serializer the API passes and parses the text
                // into a JObject, so it needs the API to pass a serializer.
                Body = Newtonsoft.Json.Linq.JObject.Parse(serializer(requestFactory()));
                // Answers with the default value, so the caller gets no response data.
                return Task.FromResult(default(T));
            }
        }

        private sealed class SpinApi : ApiBaseWithSessionCheck
        {
            private readonly ApiCommunication.Network.RpcAddress _startGame;
            private readonly ApiCommunication.Network.RpcAddress _spin;

            public SpinApi(IRequestConveyorWithSessionCheck requestConveyor, int slotId)
                : base(requestConveyor, new EmptyServerCommunicator(ServerType.Maas))
            {
                // Routes are posted under the slot id, for example "421/spin" for machine 421.
                _startGame = CreateAddressPost($"{slotId}/startGame");
                _spin = CreateAddressPost($"{slotId}/spin");
            }

            public Task<SpinAnswer> StartGameAsync() =>
                RequestConveyor.MakeRequestAsync<SpinAnswer>(_startGame, () => new object(), null, "application/x-www-form-urlencoded");

            public Task<SpinAnswer> SpinAsync(string betToken, string requestGuid) =>
                RequestConveyor.MakeRequestAsync<SpinAnswer>(_spin, () => new DefaultMaasSpinRequest { betToken = betToken, requestGUID = requestGuid },
                    JsonConvert.SerializeObject, "application/json");
        }

        /// <summary>
        /// One answer type serves both routes: the test reads Route and Bets from the start, and
        /// the field, combinations, win and balance from spins.
        /// </summary>
        private sealed class SpinAnswer
        {
            public GameField GameField { get; set; }
            public Combinations Combinations { get; set; }
            public WinInfo WinInfo { get; set; }
            public NextRouteModel Route { get; set; }
            public MaasUserStatus UserBalance { get; set; }
            public MaasBetDto Bets { get; set; }
        }
    }
}
