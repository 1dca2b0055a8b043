/*
 * Turns the server's start and spin answers into the machine's models, then into the common start
 * response and the engine's spin response, and registers these converters with the provider
 * factory. The start path runs from the server's start response to the start model, then to the
 * common StartGameResponse, then through the shared StartGameResponseProvider to the engine's
 * start response. A spin goes from the server's spin response to the spin model and then to
 * SpinResponse. Each ConvertObject builds a new target and fills it through Map, so Map can also
 * fill an object that already exists.
 */
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot408.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot408.Model;
using Slots.Common.API.Model.Machine;
using FreeSpin = ReelsEngine.BaseGame.ReelNetAPI.FreeSpin;
using IProviderFactory = ReelsEngine.BaseGame.ReelNetAPI.IProviderFactory;
using StartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot408.Providers
{
    /// <summary>A spin's answer as the machine's model: its field turned reel by reel, its combinations as win lines.</summary>
    public class Slot408MaasSpinRouteProvider : IProvider<Slot408MaasSpinResponse, Slot408MaasSpinModel>
    {
        private readonly ViewReelsProvider _viewReelsProvider;
        private readonly WinLinesProvider _winLinesProvider;

        public Slot408MaasSpinRouteProvider(ViewReelsProvider viewReelsProvider, WinLinesProvider winLinesProvider)
        {
            _viewReelsProvider = viewReelsProvider;
            _winLinesProvider = winLinesProvider;
        }

        public Slot408MaasSpinModel ConvertObject(Slot408MaasSpinResponse obj)
        {
            var model = new Slot408MaasSpinModel();
            Map(obj, model);
            return model;
        }

        public void Map(Slot408MaasSpinResponse source, Slot408MaasSpinModel target)
        {
            // A missing route leaves NextRoute null and a missing WinType leaves WinType null.
            // Unlike the start's mapping, the spin's converted field also passes through
            // Transpose, so the two models do not hold their fields in the same arrangement.
            target.NextRoute = source.Route?.Next;
            target.ViewReels = _viewReelsProvider.ConvertObject(source.GameField).Transpose();
            target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
            // A missing win block counts as no win: the amount becomes 0 rather than failing.
            target.WinAmount = source.WinInfo?.WinAmount ?? 0;
            target.WinType = source.WinType?.WinType;
            target.Bet = source.Bet;
        }
    }

    /// <summary>The machine's spin as the engine's spin response.</summary>
    public class Slot408MaasSpinResponseProvider : IProvider<Slot408MaasSpinModel, SpinResponse>
    {
        public SpinResponse ConvertObject(Slot408MaasSpinModel obj)
        {
            var response = new SpinResponse();
            Map(obj, response);
            return response;
        }

        public void Map(Slot408MaasSpinModel source, SpinResponse target)
        {
            target.ViewReels = source.ViewReels;
            target.WinLines = source.WinLines;
            target.WinAmount = source.WinAmount;
            target.WinType = source.WinType;
            // The engine's Bet takes an int, so the model's bet is cast, and FreeSpins is always a
            // new FreeSpin object whatever the model holds.
            target.Bet = new ReelsEngine.BaseGame.ReelNetAPI.Bet { Value = (int)source.Bet };
            target.FreeSpins = new FreeSpin();
        }
    }

    /// <summary>
    /// The start's answer as the machine's model (its field row by row, as the common start takes it; its bets by their
    /// values), and that
    /// model as the common start: each bet a bet feature, the last spin the field shown at the last bet.
    /// </summary>
    public class Slot408StartGameRouteProvider : IProvider<Slot408MaasStartGameResponse, Slot408MaasStartGameModel>,
        IProvider<Slot408MaasStartGameModel, StartGameResponse>
    {
        private readonly ViewReelsProvider _viewReelsProvider;

        public Slot408StartGameRouteProvider(ViewReelsProvider viewReelsProvider)
        {
            _viewReelsProvider = viewReelsProvider;
        }

        public Slot408MaasStartGameModel ConvertObject(Slot408MaasStartGameResponse obj)
        {
            var model = new Slot408MaasStartGameModel();
            Map(obj, model);
            return model;
        }

        public void Map(Slot408MaasStartGameResponse source, Slot408MaasStartGameModel target)
        {
            // Route and UserBalance are null-checked, with a missing balance read as 0 coins. Bets
            // is dereferenced directly, so an answer without its bets block throws here.
            target.NextRoute = source.Route?.Next;
            target.ViewReels = _viewReelsProvider.ConvertObject(source.GameField);
            target.BalanceInCoins = source.UserBalance?.BalanceInCoins ?? 0;
            // Each bet's key is parsed as a long, in the order the bets enumerate: keys "100",
            // "500" and "1000" give [100, 500, 1000]. A key that is not a whole number makes
            // long.Parse throw.
            target.Bets = source.Bets.Bets.Select(bet => long.Parse(bet.Key)).ToList();
            target.LastBet = source.Bets.LastBet;
        }

        public StartGameResponse ConvertObject(Slot408MaasStartGameModel obj)
        {
            var response = new StartGameResponse();
            Map(obj, response);
            return response;
        }

        public void Map(Slot408MaasStartGameModel source, StartGameResponse target)
        {
            // The counter is captured by the Select lambda and rises once per bet, so ids follow
            // the order of Bets. ToList runs the query at once, so the ids are fixed in a single
            // pass. Bets [100, 500, 1000] give features (0, 100), (1, 500) and (2, 1000).
            var betId = 0;
            target.gameFeatures = source.Bets.Select(bet => new GameFeature { id = betId++, type = GameFeatureType.Bet.ToString(), value = bet })
                .ToList();
            // These two values are set to the same constants on every start.
            target.linesCount = 1;
            target.bonusGameCompleted = true;
            target.reelsToSpin = source.ViewReels;
            // The last spin shows the start's field with no wins or features. Its bet is the first
            // feature whose value equals LastBet: with the bets above and LastBet 500, that is
            // feature id 1. If no feature matches, an empty GameFeature is used.
            target.lastSpinResult = new SpinResult
            {
                viewReels = source.ViewReels, winLines = new(), features = new(), betMultiplier = new GameFeature(),
                bet = target.gameFeatures.FirstOrDefault(bet => bet.value == source.LastBet) ?? new GameFeature()
            };
        }
    }

    /// <summary>The machine's converters: its start's (on to the common and the engine's start), its spins' and free spins'.</summary>
    public class Slot408MaasProviderRegistrar : IProviderRegistrar
    {
        private readonly Slot408StartGameRouteProvider _startGameRouteProvider;
        private readonly StartGameResponseProvider _regularStartGameProvider;
        private readonly Slot408MaasSpinRouteProvider _spinRouteProvider;
        private readonly Slot408MaasSpinResponseProvider _spinResponseProvider;

        public Slot408MaasProviderRegistrar(Slot408StartGameRouteProvider startGameRouteProvider, StartGameResponseProvider regularStartGameProvider,
            Slot408MaasSpinRouteProvider spinRouteProvider, Slot408MaasSpinResponseProvider spinResponseProvider)
        {
            _startGameRouteProvider = startGameRouteProvider;
            _regularStartGameProvider = regularStartGameProvider;
            _spinRouteProvider = spinRouteProvider;
            _spinResponseProvider = spinResponseProvider;
        }

        /// <summary>
        /// One start route provider is registered twice, once for each step of the start path. The
        /// shared provider then carries the common start response on to the engine's start
        /// response.
        /// </summary>
        public void RegisterProviders(IProviderFactory providerFactory)
        {
            providerFactory.Register<Slot408MaasStartGameResponse, Slot408MaasStartGameModel>(_startGameRouteProvider);
            providerFactory.Register<Slot408MaasStartGameModel, StartGameResponse>(_startGameRouteProvider);
            providerFactory.Register<StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(_regularStartGameProvider);
            // A spin needs only two steps: from the server's spin response to the model, then from
            // the model to the engine's SpinResponse.
            providerFactory.Register<Slot408MaasSpinResponse, Slot408MaasSpinModel>(_spinRouteProvider);
            providerFactory.Register<Slot408MaasSpinModel, SpinResponse>(_spinResponseProvider);
        }
    }
}
