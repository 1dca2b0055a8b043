using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using ContentSystem;
using Evtero;
using Evtero.Ext;
using Evtero.Platform.Null;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Storage;
using Newtonsoft.Json.Linq;
using Slots.Common;
using Slots.Common.API.Model.Challenges;
using Slots.Common.Config;
using Slots.Common.FeatureChecker;
using Slots.Common.Scene.Components;
using Slots.Common.Screen;
using Slots.Common.Timer;
using Xunit;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UI.UserInterface.Challenges.AutumnChase;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase.Factory;
using ZALVETIA.Common.UI.UserInterface.Challenges.PinkPantherChase;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon;
using ZALVETIA.Common.UI.UserInterface.Lobby.Items;
using ZALVETIA.Common.UserInterface.LotteryTickets;
using ZALVETIA.Common.UserInterface.Overlay;
using static Lobby.Tests.BlankScene;

namespace Lobby.Tests
{
    public class ChaseTests
    {
        /// <summary>
        /// The autumn chase popup's and its info tooltip's blank placeholder scenes.
        /// </summary>
        private sealed class ChaseScenes : GameIconTests.PackagedScenes
        {
            private readonly Game _game;

            public ChaseScenes(Game game) : base(game)
            {
                _game = game;
            }

            protected override AbstractNode Scene(string name)
            {
                switch (name)
                {
                    case "AutumnChase/AutumnChasePopup/sceneMain.object":
                        return Node(new ContainerNode(_game), "root",
                            Node(new ControlNode(_game), "rootStm",
                                Node(new ContainerNode(_game), "topPanelHolder"),
                                Node(new ContainerNode(_game), "tooltipsPlaceholder"),
                                WithStates(Node(new ControlNode(_game), "progressStates",
                                    Node(new ProgressBarNode(_game), "progressBar"),
                                    Node(new BitmapTextNode(_game, null), "progressValueTxt"),
                                    Node(new BitmapTextNode(_game, null), "totalValueTxt")), "progress", "complete"),
                                Node(new BitmapTextNode(_game, null), "timerTxt"),
                                Node(new ButtonNode(_game), "closeBtn"),
                                Node(new ButtonNode(_game), "info")));
                    case "PinkPantherChase/PinkPantherChasePopup/sceneMain.object":
                        return Node(new ContainerNode(_game), "root",
                            Node(new ControlNode(_game), "RootStm",
                                WithStates(Node(new ControlNode(_game), "bg",
                                    WithStates(Node(new ControlNode(_game), "map_1"), "static", "anim"),
                                    WithStates(Node(new ControlNode(_game), "map_2"), "static", "anim"),
                                    WithStates(Node(new ControlNode(_game), "map_3"), "static", "anim"),
                                    WithStates(Node(new ControlNode(_game), "map_4"), "static", "anim"),
                                    WithStates(Node(new ControlNode(_game), "map_5"), "static", "anim")), "map_1", "map_2", "map_3", "map_4", "map_5"),
                                Node(new ContainerNode(_game), "tooltip_progress",
                                    WithStates(Node(new ControlNode(_game), "done_1"), "progress", "done"),
                                    WithStates(Node(new ControlNode(_game), "done_2"), "progress", "done"),
                                    WithStates(Node(new ControlNode(_game), "done_3"), "progress", "done"),
                                    Node(new BitmapTextNode(_game, null), "progress_txt_1"), Node(new BitmapTextNode(_game, null), "progress_txt_2"),
                                    Node(new BitmapTextNode(_game, null), "progress_txt_3"), Node(new BitmapTextNode(_game, null), "coins_txt"),
                                    Node(new BitmapTextNode(_game, null), "coins_txt_2"), Node(new BitmapTextNode(_game, null), "coins_txt_3")),
                                Node(new ContainerNode(_game), "Badges",
                                    Node(new ControlNode(_game), "IndicatorMc",
                                        Node(new WidgetNode(_game), "Indicator",
                                            Node(new ProgressBarNode(_game), "ProgressBadge", Node(new SpriteNode(_game, null), "IndicatorBg"))))),
                                WithStates(Node(new ControlNode(_game), "anim_partic"), "default", "anim"),
                                Node(new ControlNode(_game), "counter",
                                    Node(new ContainerNode(_game), "Progress",
                                        WithStates(Node(new ControlNode(_game), "ProgressIndicator",
                                            Node(new BitmapTextNode(_game, null), "ProgressIndicatortxt"),
                                            Node(new BitmapTextNode(_game, null), "ProgressIndicatorTotaltxt")), "short", "long"))),
                                Node(new SpriteNode(_game, null), "info_panel_bg"),
                                Node(new ContainerNode(_game), "info_panel",
                                    WithStates(Node(new ControlNode(_game), "libertyDiscriptionTxtStates"), "inProgress", "complete")),
                                Node(new ButtonNode(_game), "CloseBtn"),
                                Node(new ContainerNode(_game), "topStringContainer",
                                    Node(new ContainerNode(_game), "CoinsBalans",
                                        Node(new ContainerNode(_game), "CoinsNumber", Node(new BitmapTextNode(_game, null), "CoinsNumber")))),
                                WithStates(Node(new ControlNode(_game), "Timer",
                                    Node(new BitmapTextNode(_game, null), "timerTxtHours"),
                                    Node(new BitmapTextNode(_game, null), "timerTxtMinute"),
                                    Node(new BitmapTextNode(_game, null), "timerTxtSeconds")), "day", "hours"),
                                Node(new ButtonNode(_game), "info"),
                                WithStates(Node(new ControlNode(_game), "chests"), "default", "chest_1", "chest_2", "chest_3"),
                                Node(new ContainerNode(_game), "tooltipsPlaceholder")));
                    case "PinkPantherChase/PinkPantherChasePopup/infoTooltip.object":
                    case "AutumnChase/AutumnChasePopup/infoTooltip.object":
                        return Node(new ContainerNode(_game), "root",
                            WithStates(Node(new ControlNode(_game), "tooltipAnimStates",
                                Node(new BitmapTextNode(_game, null), "dailyMissionsCompleteTxt0"),
                                Node(new BitmapTextNode(_game, null), "explorerMissionsCompleteTxt0"),
                                Node(new BitmapTextNode(_game, null), "powerMissionsCompleteTxt0"),
                                Node(new BitmapTextNode(_game, null), "masterMissionsCompleteTxt0")), "hideInfo", "showInfo"));
                    case "ValentinePinkPantherChase/LobbyButton/scenePinkPantherChaseBtn.object":
                    case "FeaturesIcons/AutumnChaseIcon/sceneAutumnChaseHalloweenBtn.object":
                        return Node(new ContainerNode(_game), "root",
                            WithStates(Node(new ButtonNode(_game), "btn"), "up", "completed"),
                            Node(new ControlNode(_game), "maintenanceBadge"), Node(new ControlNode(_game), "lockBadge"),
                            Node(new ControlNode(_game), "loadingBadge"));
                    case "Lottery/TopPanelTooltip/Tooltip.object":
                        return Node(new ContainerNode(_game), "root",
                            WithStates(Node(new ControlNode(_game), "tooltip",
                                Node(new ControlNode(_game), "ballTxt"),
                                Node(new ProgressBarNode(_game), "pBar",
                                    Node(new ControlNode(_game), "Skin"),
                                    Node(new ControlNode(_game), "txtRange", Node(new BitmapTextNode(_game, null), "rangeValue"))),
                                Node(new ControlNode(_game), "balls"),
                                Node(new ButtonNode(_game), "btnInfo"),
                                Node(new BitmapTextNode(_game, null), "value"),
                                Node(new ContainerNode(_game), "timerHolder")), "default", "show", "hide"));
                }
                return null;
            }
        }

        /// <summary>
        /// The chase's services as the program registers them, the dynamic config naming the
        /// running chase by its text form and the features it turns on.
        /// </summary>
        private static IContainer Container(SlotsGame game, ChaseScenes scenes, ContentProvider content, string chase, JObject features = null, Slots.Common.DeviceInfo.IKeyValueStorage settings = null)
        {
            var config = new DynamicConfig(new JObject { ["challenges"] = new JObject { ["chase"] = chase }, ["features"] = features ?? new JObject() }, "local");

            var builder = new ContainerBuilder();
            builder.RegisterModule<ChallengeChaseModule>();
            builder.RegisterInstance(game).As<SlotsGame>().As<Game>();
            builder.RegisterInstance(scenes).As<IDispatcher>();
            builder.RegisterType<EventAggregator>().As<IEventAggregator>().SingleInstance();
            builder.RegisterType<ComponentManager>().As<IComponentManager>().SingleInstance();
            builder.RegisterType<LoadingOverlayController>().As<ILoadingOverlayController>().SingleInstance();
            builder.RegisterInstance(content).As<IContentProvider>();
            builder.RegisterType<UiControlFactory>().As<IUiControlFactory>().SingleInstance();
            builder.RegisterInstance(config).As<IDynamicConfig>();
            if (settings != null)
            {
                builder.RegisterInstance(settings);
            }
            // The indicators' image manager and the albums' badges: no popup asks for them.
            builder.Register<IChallengesImageManager>(c => throw new InvalidOperationException());
            builder.Register<IAlbumSpecialItemBadgeFactory>(c => throw new InvalidOperationException());
            return builder.Build();
        }

        [Fact]
        public async Task TheRunningChasesPopupOpensThroughTheContainersChaseFactory()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            var folder = Path.Combine(Path.GetTempPath(), "lobby-chase-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(folder, "AutumnChase", "AutumnChasePopup"));
            Directory.CreateDirectory(Path.Combine(folder, "Lottery", "TopPanelTooltip"));
            Directory.CreateDirectory(Path.Combine(folder, "FeaturesIcons", "AutumnChaseIcon"));
            var scenes = new ChaseScenes(game);
            using var storage = new FileStorage(folder);
            using var content = new ContentProvider(new ContentHierarchy(new ContentHierarchyBuilder(scenes).Build(storage), null));
            using var container = Container(game, scenes, content, "autumn", new JObject { ["HalloweenLobbyButton"] = true });

            var factory = container.Resolve<IChallengeChaseScreenFactory>();
            var popup = Assert.IsType<AutumnChasePopup>(await factory.CreateChasePopupAsync());

            var best = new ChallengeMission { Value = 400 };
            best.UpdateProgress(150);
            var challenge = new ChallengeInfo { Mission = { best, new ChallengeMission { Value = 100 } },
                ScoresData = new List<ChallengeScoresData> { new ChallengeScoresData { Type = ChallengeType.Power, Score = 1200 } } };
            popup.InitializeData(challenge, new CountdownWrapper(), null, null, 0, false);
            popup.Open();

            Assert.True(popup.IsOpened);
            Assert.Equal("150", popup.SceneObject.FindById<BitmapTextNode>("progressValueTxt").TextRenderer.Text);
            Assert.Equal("400", popup.SceneObject.FindById<BitmapTextNode>("totalValueTxt").TextRenderer.Text);

            // The info button shows the chase's scores in the tooltip the container's controller builds.
            popup.SceneObject.FindById<ButtonNode>("info").DoClick();
            var tooltip = Assert.IsType<AutumnChaseTooltipUiControl>(Assert.Single(popup.SceneObject.FindById<ContainerNode>("tooltipsPlaceholder").Children));
            Assert.Equal("1,200", tooltip.SceneObject.FindById<BitmapTextNode>("powerMissionsCompleteTxt0").TextRenderer.Text);

            // A control whose constructor takes the program's services (the lottery's tooltip, the
            // game) gets them from the container through the program's control factory.
            var lotteryTooltip = container.Resolve<IUiControlFactory>().CreateAndInitialize<LotteryTopPanelTooltip>();
            Assert.Equal("timerHolder", lotteryTooltip.TimerHolder.Id);

            // The Halloween button stands for the autumn chase's while the config turns it on.
            Assert.IsType<LobbyAutumnChaseHalloweenButton>(await factory.CreateLobbyButtonAsync());

            // No finished chase named: no summary popup.
            Assert.Null(await factory.CreateSummaryPopupAsync());
            popup.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task TheValentineChasesLobbyButtonComesFromItsVariantsScene()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            var folder = Path.Combine(Path.GetTempPath(), "lobby-chase-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(folder, "ValentinePinkPantherChase", "LobbyButton"));
            var scenes = new ChaseScenes(game);
            using var storage = new FileStorage(folder);
            using var content = new ContentProvider(new ContentHierarchy(new ContentHierarchyBuilder(scenes).Build(storage), null));
            using var container = Container(game, scenes, content, "valentinePanther");

            // The button's scene name holds the variant's placeholder ({PinkPantherChase}), which
            // the factory fills with the Valentine variant's base path.
            var button = Assert.IsType<LobbyPinkPantherChaseButton>(await container.Resolve<IChallengeChaseScreenFactory>().CreateLobbyButtonAsync());
            button.SetCompleteState();
            Assert.True(button.Button.IsInState(LobbyAutumnChaseButton.States.Completed));
            button.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>The device's settings, in memory.</summary>
        private sealed class Settings : Dictionary<string, object>, Slots.Common.DeviceInfo.IKeyValueStorage
        {
            public bool Contains(string key) => ContainsKey(key);
            public void Put<T>(string key, T value) => this[key] = value;
            public T Get<T>(string key, T defaultValue) => TryGetValue(key, out var value) ? (T)value : defaultValue;
        }

        [Fact]
        public async Task ThePinkPanthersPopupShowsTheMapOfItsProgressAndCountsUpToIt()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            var folder = Path.Combine(Path.GetTempPath(), "lobby-chase-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(folder, "PinkPantherChase", "PinkPantherChasePopup"));
            var scenes = new ChaseScenes(game);
            using var storage = new FileStorage(folder);
            using var content = new ContentProvider(new ContentHierarchy(new ContentHierarchyBuilder(scenes).Build(storage), null));
            using var container = Container(game, scenes, content, "panther", settings: new Settings());

            var popup = Assert.IsType<PinkPantherChasePopup>(await container.Resolve<IChallengeChaseScreenFactory>().CreateChasePopupAsync());
            var challenge = new ChallengeInfo { ChallengeId = 7, Reward = { Coins = 1500000 } };
            foreach (var (value, coins) in new[] { (25.0, 2000.0), (10.0, 1000.0), (50.0, 3000.0), (80.0, 0.0) })
            {
                var mission = new ChallengeMission { Value = value, Coins = coins };
                mission.UpdateProgress(Math.Min(value, 30));
                challenge.Mission.Add(mission);
            }
            popup.InitializeData(challenge, new CountdownWrapper(), null, null, 0, false);
            var scene = popup.SceneObject;

            // 30 of 80: the map of the milestone reached (25, the third), its line done as the first's, the third's not.
            Assert.True(scene.FindById<ControlNode>("bg").IsInState("map_3"));
            Assert.True(scene.FindById<ControlNode>("map_3").IsInState("anim"));
            Assert.Equal("10", scene.FindById<BitmapTextNode>("progress_txt_1").TextRenderer.Text);
            Assert.Equal("3K", scene.FindById<BitmapTextNode>("coins_txt_3").TextRenderer.Text);
            Assert.True(scene.FindById<ControlNode>("done_2").IsInState("done"));
            Assert.True(scene.FindById<ControlNode>("done_3").IsInState("progress"));
            Assert.Equal("1,500,000", scene.FindById<BitmapTextNode>("CoinsNumber").TextRenderer.Text);

            // Opened, the counter counts up to the progress on the game's frames; the first open of the chase holds
            // its close button back for the info tooltip.
            popup.Open();
            Assert.True(scene.FindById<ButtonNode>("CloseBtn").Hidden);
            for (uint frame = 1; frame < 200; frame++)
            {
                game.FramePulse.Pulsate(frame, 16f);
            }
            Assert.Equal("30", scene.FindById<BitmapTextNode>("ProgressIndicatortxt").TextRenderer.Text);
            Assert.Equal("80", scene.FindById<BitmapTextNode>("ProgressIndicatorTotaltxt").TextRenderer.Text);
            Assert.Equal(30, scene.FindById<ProgressBarNode>("ProgressBadge").Numeric.Value);
            Assert.True(scene.FindById<ControlNode>("ProgressIndicator").IsInState("long"));
            popup.Dispose();
            Directory.Delete(folder, true);
        }
    }
}
