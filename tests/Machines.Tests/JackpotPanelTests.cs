using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Evtero.Components;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.BlockingAction;
using Slots.Common.Controllers;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Data;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Core.Conditions;
using ConditionProvider = ZALVETIA.Machines.Shared.Slot.Common.ConditionProvider;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Controller;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Model;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Provider;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.Common;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Module;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot421.Jackpots;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Module;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Popup;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot336.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Module;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.StartGame;

namespace Machines.Tests
{
    /// <summary>
    /// A MAAS machine's jackpot panel (its common module): each jackpot's element in the panel's node shows the bet times
    /// the multiplier the start gives the jackpot's id.
    /// </summary>
    public class JackpotPanelTests : CheckedHosts
    {
        [Fact]
        public void Slot421sPanelShowsEachJackpotAsTheBetTimesTheStartsMultiplierOfItsId()
        {
            using var host = new MiniGameHost();
            // The start's Jackpots keys are jackpot ids as strings and its values are multipliers;
            // the mapping config below ties Mini to id 5 and Grand to id 2, so these are the two
            // entries the panel reads.
            var start = new Slot421StartGameResponseProvider(new GameSession(), new JackpotFeatureProvider()).ConvertObject(new Slot421MaasStartGameModel
            {
                Bets = new List<long> { 100, 200 },
                LastBet = 200,
                Jackpots = new MaasJackpots { Jackpots = { ["5"] = 50, ["2"] = 1000 } },
            });
            var starts = new DefaultStartGameResponseProvider();
            // Pushed before the container is built, so this start is the current one when the
            // controller updates.
            starts.PushNext(start, null);
            IConditionProvider conditions = new ConditionProvider();
            // The module is given the IsFreeSpinsEnd condition, here fixed to false.
            conditions.RegisterCondition("IsFreeSpinsEnd", new FuncCondition(() => false));
            var scene = new ContainerNode(host.Game) { Id = "root" };
            var panel = new ContainerNode(host.Game) { Id = "jp_panel" };
            // Node ids follow the config's pattern "jackpot_{0}" with the lowercase tier names,
            // and the list keeps mini before grand, the order the assertion compares in.
            var texts = new[] { "mini", "grand" }.Select(name => new BitmapTextNode(host.Game, null) { Id = "jackpot_" + name }).ToList();
            scene.AddChild(panel);
            texts.ForEach(panel.AddChild);
            var builder = new ContainerBuilder();
            builder.RegisterModule<JackpotPanelCommonModule>();
            builder.RegisterInstance(starts).As<IStartGameResponseProvider>();
            builder.RegisterInstance(conditions);
            // GetBetValue always returns 200, the bet the expected amounts are worked from.
            builder.RegisterInstance(new Bet()).As<ISlot421BetProvider>();
            builder.RegisterInstance(new Scene { SlotScene = scene }).As<ISlotSceneProvider>();
            // A pulse the test drives by hand; this test runs no frames and relies only on Update.
            builder.RegisterInstance(new Evtero.ManualFramePulse()).As<Evtero.IFramePulse>();
            builder.RegisterInstance(new JackpotTypeToIdMappingConfig { TypeToIdMapping = new Dictionary<NamedJackpot, int> { [NamedJackpot.Mini] = 5, [NamedJackpot.Grand] = 2 } })
                .As<IJackpotTypeToIdMappingConfig>();
            // The "Default" entry names the panel's root node and the element id pattern, and both
            // must match the node ids built above.
            builder.RegisterInstance(new JackpotPanelNodesCommonStructureConfig
            {
                Panels = new Dictionary<string, JackpotPanelStructureSubConfig>
                    { ["Default"] = new JackpotPanelStructureSubConfig { RootJackpotPanel = "jp_panel", JackpotElementPattern = "jackpot_{0}" } },
            }).As<IJackpotPanelNodesCommonStructureConfig>();
            foreach (var type in new[] { NamedJackpot.Mini, NamedJackpot.Grand })
            {
                // One calculator per tier: the TypedParameter hands each registration its
                // NamedJackpot, and both are registered under IJackpotElementDataCalculator, so
                // the container supplies both.
                builder.RegisterType<Slot421JackpotElementDataCalculator>().WithParameter(new TypedParameter(typeof(NamedJackpot), type))
                    .As<IJackpotElementDataCalculator>();
            }
            using var container = builder.Build();

            container.Resolve<IJackpotPanelController>().Update();

            // Mini is 200 × 50 = 10,000 and Grand is 200 × 1000 = 200,000.
            Assert.Equal(new[] { "10,000", "200,000" }, texts.Select(text => text.TextRenderer.Text));
        }

        [Fact]
        public async Task Slot421sSocialJackpotShowsTheBetTimesItsMultiplierAndAWheelsWonSocialJackpotShowsTheSpinsWinInThePanelThenItsPopup()
        {
            using var host = new MiniGameHost();
            var start = new Slot421StartGameResponseProvider(new GameSession(), new JackpotFeatureProvider()).ConvertObject(new Slot421MaasStartGameModel
            {
                Bets = new List<long> { 200 },
                LastBet = 200,
                Jackpots = new MaasJackpots { Jackpots = { ["5"] = 50, ["4"] = 100, ["3"] = 200, ["2"] = 1000, ["1"] = 7000 } },
            });
            var starts = new DefaultStartGameResponseProvider();
            starts.PushNext(start, null);
            IConditionProvider conditions = new ConditionProvider();
            conditions.RegisterCondition("IsFreeSpinsEnd", new FuncCondition(() => false));
            var scene = new ContainerNode(host.Game) { Id = "root" };
            var panel = new ContainerNode(host.Game) { Id = "jp_panel" };
            var texts = new[] { "mini", "social" }.Select(name => new BitmapTextNode(host.Game, null) { Id = "jackpot_" + name }).ToList();
            scene.AddChild(panel);
            texts.ForEach(panel.AddChild);
            // Spin answers are pushed here later, so the popup controller reads the spin pushed
            // just before it runs.
            var spins = new WritableResponseProvider<Slot421MaasSpinModel>();
            // Records popup parameters in place of opening scenes, for the checks at the end.
            var popups = new Popups();
            var builder = new ContainerBuilder();
            builder.RegisterModule<Slot421JackpotModule>();
            builder.RegisterInstance(starts).As<IStartGameResponseProvider>();
            builder.RegisterInstance(conditions);
            builder.RegisterInstance(new Bet()).As<ISlot421BetProvider>();
            builder.RegisterInstance(new Scene { SlotScene = scene }).As<ISlotSceneProvider>();
            builder.RegisterInstance(spins).As<IResponseProvider<Slot421MaasSpinModel>>();
            builder.RegisterInstance(new Wheel()).As<ISlot421WheelDataProvider>();
            builder.RegisterInstance(popups).As<IMachineOpenPopupManager>();
            // Single instance, so the value the test sets through a resolved storage is the one
            // the panel reads.
            builder.RegisterType<SlotSharedDataStorage>().As<ISlotSharedDataStorage>().SingleInstance();
            builder.RegisterInstance(new Evtero.ManualFramePulse()).As<Evtero.IFramePulse>();
            // A game-feature manager primed through PostConstruction with a single Bet feature of
            // value 200.
            var bets = new GameFeatureManager(421, new GameSession(), new EventAggregator());
            bets.PostConstruction(new ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse
                { GameFeatures = new() { new ReelsEngine.BaseGame.ReelNetAPI.GameFeatureModel { Id = 1, Value = 200, Type = ReelsEngine.BaseGame.ReelNetAPI.GameFeatureType.Bet } } });
            builder.RegisterInstance(bets);
            using var container = builder.Build();

            // The panel: the mini's amount and the social jackpot's are the bet times their multipliers as the start gives them;
            // while the free spins or the wheel keep their average bet, the social jackpot's is counted at that bet.
            container.Resolve<IJackpotPanelController>().Update();
            // Mini is 200 × 50 = 10,000 and social is 200 × 7000 = 1,400,000.
            Assert.Equal(new[] { "10,000", "1,400,000" }, texts.Select(text => text.TextRenderer.Text));
            container.Resolve<ISlotSharedDataStorage>().Set<long>("AverageBetSocialJackpot", 300);
            container.Resolve<IJackpotPanelController>().Update();
            // At the kept average bet of 300 the social item becomes 300 × 7000 = 2,100,000.
            Assert.Equal("2,100,000", texts[1].TextRenderer.Text);

            // The wheel wins the social jackpot (id 1): the spin's win is shown in its item, then its popup opens with it.
            spins.PushNext(new Slot421MaasSpinModel { SocialJackpot = new Slot421SocialJackpot { JackpotWin = 123456 } });
            // The checks below expect this call to take the pushed spin's JackpotWin and the
            // wheel's won id 1, write the win into the social item and open one popup through the
            // recording manager.
            await container.Resolve<Slot421JackpotPopupController>().AddJackpotPopupAsync(CancellationToken.None);

            Assert.Equal("123,456", texts[1].TextRenderer.Text);
            // Exactly one popup is expected, and its parameters must be a JackpotPopupDto.
            var popup = Assert.IsType<JackpotPopupDto>(Assert.Single(popups.Opened));
            Assert.Equal((1, 123456L), (popup.JackpotId, popup.WinAmount));
        }

        [Fact]
        public void Slot450sMiniFollowsItsDataModelAsFramesRunAndItsMajorWaitsForThePanelsUpdate()
        {
            using var host = new MiniGameHost();
            var start = new Slot450StartGameResponseProvider(new GameSession()).ConvertObject(new Slot450MaasStartGameModel
            {
                Bets = new List<long> { 200 },
                LastBet = 200,
                Jackpots = new Slot336MaasJackpots { JackpotsInfo = new List<Slot336MaasJackpotInfo>
                    { new Slot336MaasJackpotInfo { JackpotId = 0, Multiplier = 50 }, new Slot336MaasJackpotInfo { JackpotId = 2, Multiplier = 1000 } } },
            });
            var starts = new DefaultStartGameResponseProvider();
            starts.PushNext(start, null);
            var scene = new ContainerNode(host.Game) { Id = "root" };
            // The panel node is named "jackpot" here, and the test registers no panel-structure or
            // id-mapping config.
            var panel = new ContainerNode(host.Game) { Id = "jackpot" };
            var texts = new[] { "mini", "major" }.Select(name => new BitmapTextNode(host.Game, null) { Id = "jackpot_" + name }).ToList();
            scene.AddChild(panel);
            texts.ForEach(panel.AddChild);
            // Kept in a variable so the test can run frames by hand with Pulsate.
            var frames = new Evtero.ManualFramePulse();
            var builder = new ContainerBuilder();
            builder.RegisterModule<Slot450JackpotModule>();
            builder.RegisterInstance(starts).As<IStartGameResponseProvider>();
            builder.RegisterInstance(new Scene { SlotScene = scene }).As<ISlotSceneProvider>();
            builder.RegisterType<SlotSharedDataStorage>().As<ISlotSharedDataStorage>().SingleInstance();
            builder.RegisterInstance(frames).As<Evtero.IFramePulse>();
            var bets = new GameFeatureManager(450, new GameSession(), new EventAggregator());
            bets.PostConstruction(new ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse
                { GameFeatures = new() { new ReelsEngine.BaseGame.ReelNetAPI.GameFeatureModel { Id = 1, Value = 200, Type = ReelsEngine.BaseGame.ReelNetAPI.GameFeatureType.Bet } } });
            builder.RegisterInstance(bets);
            using var container = builder.Build();
            var jackpots = container.Resolve<IJackpotPanelController>();
            jackpots.Update();
            Assert.Equal(new[] { "10,000", "200,000" }, texts.Select(text => text.TextRenderer.Text));

            // The wheel keeps its average bet after it tells the bet changed (the panel's update): the mini (its module's
            // OnJackpotDataModelUpdate item) shows its amount at that bet as the next frame runs, the major (a social tier, Default) at
            // the panel's next update; once it is let go, the mini at the bet again as the next frame runs.
            container.Resolve<ISlotSharedDataStorage>().Set<long>("AverageBetSocialJackpot", 300);
            // After one frame the mini is 300 × 50 = 15,000, while the major still shows 200,000
            // because it waits for Update.
            frames.Pulsate(1, 0.02f);
            Assert.Equal(new[] { "15,000", "200,000" }, texts.Select(text => text.TextRenderer.Text));
            jackpots.Update();
            // The major at the kept bet: 300 × 1000 = 300,000.
            Assert.Equal("300,000", texts[1].TextRenderer.Text);
            container.Resolve<ISlotSharedDataStorage>().Clear("AverageBetSocialJackpot");
            // After Clear the mini goes back to 200 × 50 = 10,000 on the next frame, and the major
            // keeps 300,000 because Update is not called again.
            frames.Pulsate(2, 0.02f);
            Assert.Equal(new[] { "10,000", "300,000" }, texts.Select(text => text.TextRenderer.Text));
        }

        /// <summary>
        /// Fixed wheel data: counter and total win 0, won jackpot id 1, which the second test's
        /// start gives multiplier 7000.
        /// </summary>
        private sealed class Wheel : ISlot421WheelDataProvider
        {
            public int GetCurrentCounter() => 0;

            public long GetTotalWin() => 0;

            public int GetWonJackpotId() => 1;
        }

        /// <summary>The machine's popups as the host opens them (the popups' scenes are not loaded here).</summary>
        private sealed class Popups : IMachineOpenPopupManager
        {
            /// <summary>
            /// The parameters of each opened popup, in the order they were opened.
            /// </summary>
            public List<object> Opened { get; } = new List<object>();

            public Task<TResult> OpenPopupAsync<TController, TParameters, TResult>(TParameters parameters, CancellationToken token,
                BlockingActionCommandType commandType, bool isUnique, BlockingActionSource source, bool storeExitInHistory, bool hideGameLogo,
                BlockingActionSource closingSource, BlockingActionCommandType sourceButtonCommand, BlockingActionCommandType blockActionCommandType,
                bool shouldBlock) where TController : ControllerWithResultBase<TResult>
            {
                Opened.Add(parameters);
                // Completes at once with the result type's default, so an awaiting caller goes on
                // without waiting for a popup to close.
                return Task.FromResult(default(TResult));
            }
        }

        /// <summary>
        /// Holds the scene root for the panel to search; SoundScene stays null in these tests.
        /// </summary>
        private sealed class Scene : ISlotSceneProvider
        {
            public GameComponent SlotScene { get; set; }

            public GameComponent SoundScene { get; set; }
        }

        /// <summary>
        /// A bet fixed at 200.
        /// </summary>
        private sealed class Bet : ISlot421BetProvider
        {
            public event Action<long> OnBetChanged;

            public long GetBetValue() => 200;
        }
    }
}
