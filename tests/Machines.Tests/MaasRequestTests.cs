/*
 * Drives a MAAS slot's request pipeline, built from MaasCommonSlotBuilderModule, with a local
 * RouteServer in place of the network. Build registers the module, the host services, a route
 * configuration that sends the spin, freeSpin and start routes to RouteServer, and a DTO
 * configuration for the spin bodies. After the build it registers three providers: the server's
 * answer to SpinModel, SpinModel to the engine's SpinResponse, and SpinModel to the common start
 * response. The tests run the spin requestor, the start requestor and the game state machine, and
 * check which route each request took, its body and the converted answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Evtero;
using Slots.Common;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Common;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Modules;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Shared.Maas.Response.Processing;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using CommonStartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace Machines.Tests
{
    /// <summary>
    /// A MAAS machine's spin as its modules join it: the route's body from the machine's DTO
    /// configuration, the server's answer turned into the route's model by the machine's providers
    /// (the field's and the combinations' converters), kept as the current model and handed back as
    /// the engine's spin response; the route the server names next is asked next.
    /// </summary>
    public class MaasRequestTests
    {
        [Fact]
        public async Task ASpinAsksTheRouteTheServerNamedWithItsBodyAndAnswersTheEnginesSpinResponse()
        {
            var server = new RouteServer();
            await using var container = Build(server);
            var requestor = container.Resolve<MaasSpinRequestor>();

            // The first request goes to the spin route, whose answer names freeSpin next.
            var spin = await requestor.DoRequest();

            Assert.Equal("spin", server.Requests[0].Route);
            // 25 comes from DtoConfiguration's builder for the spin route.
            Assert.Equal(25, server.Requests[0].Body.SpinBet);
            // SetAutoGuid fills RequestGuid with a fresh GUID string.
            Assert.True(Guid.TryParse(server.Requests[0].Body.RequestGuid, out _));
            // The server's rows become the engine's reels, the payload's "line,reel" positions its
            // flat icon indexes (line * reels + reel).
            Assert.Equal(new List<List<int>> { new() { 1, 4 }, new() { 2, 5 }, new() { 3, 6 } }, spin.ViewReels);
            var line = Assert.Single(spin.WinLines);
            // Line index 2 and amount 40 come from the payload key "2:40".
            Assert.Equal(2, line.LineIndex);
            Assert.Equal(40, line.WinAmount);
            // With three reels, "0,0" gives 0 × 3 + 0 = 0 and "1,1" gives 1 × 3 + 1 = 4.
            Assert.Equal(new List<int> { 0, 4 }, line.IconsIndexes);
            Assert.Equal(40, spin.WinAmount);
            // The kept model and the engine response share one ViewReels list, because
            // SpinResponseProvider copies the reference.
            Assert.Same(container.Resolve<IResponseProvider<SpinModel>>().Current.ViewReels, spin.ViewReels);

            var freeSpin = await requestor.DoRequest();

            // The spin's answer named freeSpin, so the second request goes there.
            Assert.Equal("freeSpin", server.Requests[1].Route);
            // Each request gets its own GUID.
            Assert.NotEqual(server.Requests[0].Body.RequestGuid, server.Requests[1].Body.RequestGuid);
            // The free spin's answer has null Combinations, which convert to no win lines.
            Assert.Empty(freeSpin.WinLines);

            // A wheel's answer, got outside the routes' requests, names the route asked next.
            container.Resolve<IRawResponseProcessor>().ProcessResponse("freeSpin", new { Route = new NextRouteModel { Next = "freeSpin" } });
            await requestor.DoRequest();

            Assert.Equal("freeSpin", server.Requests[2].Route);
        }

        /// <summary>
        /// The start route, asked by MaasStartGameRequestor: its answer as the server's common start response
        /// (the machine's provider makes it of the route's model) and as the engine's, both kept for the
        /// machine's parts by the start game response provider.
        /// </summary>
        [Fact]
        public async Task TheStartAsksTheStartRouteAndKeepsItsAnswerInBothForms()
        {
            var server = new RouteServer();
            await using var container = Build(server);

            var common = await container.Resolve<MaasStartGameRequestor>().DoRequest();

            // Only the start route is asked.
            Assert.Equal("start", Assert.Single(server.Requests).Route);
            var starts = container.Resolve<IStartGameResponseProvider>();
            // The provider keeps the same instance that the requestor returned.
            Assert.Same(common, starts.Current);
            // Rows come back as the server sent them, because SpinRouteProvider transposes the
            // field into reels and CommonStartProvider transposes them back.
            Assert.Equal(new List<List<int>> { new() { 1, 2, 3 }, new() { 4, 5, 6 } }, common.reelsToSpin);
            Assert.Equal(common.reelsToSpin, starts.Response.InitialReels);
            // Paytable is indexed by item id; id 7 is the fixed item that CommonStartProvider
            // adds.
            Assert.Equal(new List<int> { 5, 10 }, starts.Response.Paytable[7].Prizes);
            // RouteServer answers the start with spin next, since only the spin route counts as
            // won.
            Assert.Equal("spin", container.Resolve<IMaasRequestRouteConfiguration>().NextRoute);
        }

        /// <summary>
        /// The game state machine that the common module makes: started on the start's answer it idles, a spin
        /// asks the route the server named through MaasSpinRequestor and stops on its answer, and the reels'
        /// stop hands it back to idle; its states stand in the holder that the workers' controllers attach to.
        /// </summary>
        [Fact]
        public async Task TheCommonModulesGameStateMachineSpinsThroughTheRoutesAndStopsOnTheAnswer()
        {
            var server = new RouteServer();
            await using var container = Build(server);
            var machine = container.Resolve<IGameStateMachine<SpinResponse>>();

            // DoStart is given a response with a FreeSpins object, as SpinResponseProvider also
            // always sets one.
            machine.DoStart(new SpinResponse { FreeSpins = new ReelsEngine.BaseGame.ReelNetAPI.FreeSpin() });
            Assert.True(machine.ActiveStateIs("Idle"));
            // RouteServer returns completed tasks, and the checks below follow DoSpin with no
            // await.
            machine.DoSpin();

            Assert.Equal("spin", Assert.Single(server.Requests).Route);
            Assert.True(machine.ActiveStateIs("Stop"));
            // 40 is the spin route's win.
            Assert.Equal(40, machine.GetStop().CurrentResponse.WinAmount);
            // The machine's MakeRequest state is the very instance held under "MakeRequest" in the
            // state holder.
            Assert.Same(machine.GetMakeRequest(), container.Resolve<IStateMachineStateHolder>().GetState("MakeRequest"));
            machine.Resume();
            // Resolved through the non-generic interface, which has to report the same machine's
            // state.
            Assert.True(container.Resolve<IGameStateMachine>().ActiveStateIs("Idle"));
        }

        /// <summary>The machine's container as its modules and the host fill it.</summary>
        private static IContainer Build(RouteServer server)
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<MaasCommonSlotBuilderModule>();
            builder.RegisterType<EventAggregator>().As<IEventAggregator>().SingleInstance();
            builder.RegisterType<ManualFramePulse>().As<IFramePulse>().SingleInstance();
            builder.RegisterType<ZALVETIA.Machines.Slot.ReelNetAPI.NetAPIProviderFactory>().As<IProviderFactory>().SingleInstance();
            builder.RegisterType<WritableResponseProvider<SpinModel>>()
                .As<IWritableResponseProvider<SpinModel>>().As<IResponseProvider<SpinModel>>().SingleInstance();
            // Registered so RouteConfiguration can take it as a constructor argument.
            builder.RegisterInstance(server);
            builder.RegisterType<RouteConfiguration>().As<IMaasRequestRouteConfiguration>().SingleInstance();
            builder.RegisterType<DtoConfiguration>().As<IMaasRequestDtoConfiguration>().SingleInstance();
            var container = builder.Build();
            var providers = container.Resolve<IProviderFactory>();
            // Providers are registered after the build, because SpinRouteProvider is made from
            // ViewReelsProvider and WinLinesProvider resolved from this container.
            providers.Register(new SpinRouteProvider(container.Resolve<ViewReelsProvider>(), container.Resolve<WinLinesProvider>()));
            providers.Register(new SpinResponseProvider());
            providers.Register(new CommonStartProvider());
            return container;
        }

        /// <summary>
        /// IGuidRequestDto lets SetAutoGuid fill RequestGuid; SpinBet stays 0 wherever no builder
        /// sets it, as on freeSpin.
        /// </summary>
        private class SpinBody : IGuidRequestDto
        {
            public long SpinBet { get; set; }

            public string RequestGuid { get; set; }
        }

        private class SpinAnswer
        {
            public NextRouteModel Route { get; set; }

            public GameField GameField { get; set; }

            public Combinations Combinations { get; set; }

            public long WinAmount { get; set; }
        }

        public class SpinModel : IRouteResponse
        {
            /// <summary>
            /// Carries the route the server named, and the tests show that the next request goes
            /// there.
            /// </summary>
            public string NextRoute { get; set; }

            public List<List<int>> ViewReels { get; set; }

            public List<Line> WinLines { get; set; }

            public long WinAmount { get; set; }
        }

        /// <summary>
        /// Answers a spin with a win on line 2 and free spins next, and a free spin with nothing.
        /// </summary>
        private class RouteServer
        {
            /// <summary>
            /// Every request in arrival order, with its route and body; the start route's body is
            /// null.
            /// </summary>
            public List<(string Route, SpinBody Body)> Requests { get; } = new();

            public Task<SpinAnswer> AnswerAsync(string route, SpinBody body)
            {
                Requests.Add((route, body));
                // Only the spin route wins: it names freeSpin next and carries combinations and
                // 40, while every other route names spin next with null combinations and no win.
                var won = route == "spin";
                return Task.FromResult(new SpinAnswer
                {
                    Route = new NextRouteModel { Next = won ? "freeSpin" : "spin" },
                    GameField = new GameField { Reels = new List<List<int>> { new() { 1, 2, 3 }, new() { 4, 5, 6 } } },
                    Combinations = won
                        ? new Combinations { Payload = new WinLinesPayload { WinLines = new Dictionary<string, List<string>> { ["2:40"] = new() { "0,0", "1,1" } } } }
                        : null,
                    WinAmount = won ? 40 : 0
                });
            }
        }

        private class RouteConfiguration : MaasRequestRouteConfiguration
        {
            public RouteConfiguration(MaasRequestBuilderFactory builderFactory, RouteServer server) : base(builderFactory)
            {
                // spin and freeSpin share the same request chain, and each lambda captures its own
                // route name for the server.
                foreach (var route in new[] { "spin", "freeSpin" })
                {
                    Request<SpinModel, SpinAnswer, SpinBody>(route, body => server.AnswerAsync(route, body))
                        .WithCommonDecorators()
                        .WithSpinAdapt()
                        .WithEventAggregatorMessage()
                        .WithCommonExceptionsHandlers()
                        .BuildAndRegister(this);
                }

                // The start has no body type, so its lambda passes a null body, and it takes the
                // start-game adaptation in place of the spin's.
                Request<SpinModel, SpinAnswer>("start", () => server.AnswerAsync("start", null))
                    .WithCommonDecorators()
                    .WithStartGameAdapt()
                    .BuildAndRegister(this);
            }
        }

        private class DtoConfiguration : MaasRequestDtoConfiguration
        {
            public DtoConfiguration(MaasRequestDtoBuilderFactory builderFactory) : base(builderFactory)
            {
                // spin sets the bet to 25 and a GUID, freeSpin only a GUID; start gets no DTO.
                DtoForRoute<SpinBody>("spin", b => b.Set(dto => dto.SpinBet = 25).SetAutoGuid());
                DtoForRoute<SpinBody>("freeSpin", b => b.SetAutoGuid());
            }
        }

        private class SpinRouteProvider : IProvider<SpinAnswer, SpinModel>
        {
            private readonly ViewReelsProvider _reels;
            private readonly WinLinesProvider _lines;

            public SpinRouteProvider(ViewReelsProvider reels, WinLinesProvider lines)
            {
                _reels = reels;
                _lines = lines;
            }

            public SpinModel ConvertObject(SpinAnswer obj)
            {
                var model = new SpinModel();
                Map(obj, model);
                return model;
            }

            public void Map(SpinAnswer source, SpinModel target)
            {
                target.NextRoute = source.Route.Next;
                // The converted field is transposed, turning the server's rows into the engine's
                // reels.
                target.ViewReels = _reels.ConvertObject(source.GameField).Transpose();
                if (source.Combinations != null)
                {
                    // ReelCount is set before the lines are converted, since flat icon indexes are
                    // line × reels + reel; null Combinations skip this step.
                    source.Combinations.ReelCount = target.ViewReels.Count;
                }

                // Null Combinations still pass through here, and the first test expects them to
                // give no lines.
                target.WinLines = _lines.ConvertObject(source.Combinations);
                target.WinAmount = source.WinAmount;
            }
        }

        /// <summary>The start route's model as the server's common start response (rows as the server sends them).</summary>
        private class CommonStartProvider : IProvider<SpinModel, CommonStartGameResponse>
        {
            public CommonStartGameResponse ConvertObject(SpinModel obj)
            {
                var response = new CommonStartGameResponse();
                Map(obj, response);
                return response;
            }

            public void Map(SpinModel source, CommonStartGameResponse target)
            {
                // Transposing back gives the rows in the server's order.
                target.reelsToSpin = source.ViewReels.Transpose();
                // A fixed paytable with one item, id 7, whose prizes the start test checks.
                target.payTable = new List<Slots.Common.API.Model.Machine.PaytableItem> { new Slots.Common.API.Model.Machine.PaytableItem { id = 7, name = "seven", prizes = new List<int> { 5, 10 } } };
            }
        }

        private class SpinResponseProvider : IProvider<SpinModel, SpinResponse>
        {
            public SpinResponse ConvertObject(SpinModel obj)
            {
                var response = new SpinResponse();
                Map(obj, response);
                return response;
            }

            public void Map(SpinModel source, SpinResponse target)
            {
                // The lists are shared with the model, not copied.
                target.ViewReels = source.ViewReels;
                target.WinLines = source.WinLines;
                target.WinAmount = source.WinAmount;
                // FreeSpins is always set to a new object.
                target.FreeSpins = new ReelsEngine.BaseGame.ReelNetAPI.FreeSpin();
            }
        }
    }
}
