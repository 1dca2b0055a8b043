/*
 * Tests the seasonal chase popups, lobby buttons and tooltips as the program's container builds
 * them. Container registers the chase module and its services around a DynamicConfig that names
 * the running chase, and the IChallengeChaseScreenFactory resolved from it creates that chase's
 * screens. ChaseScenes answers each scene path with a placeholder tree. Each test gives the
 * content hierarchy a fresh temporary folder holding the scene folders it opens, and removes it at
 * the end. Popups take a ChallengeInfo built in the test and are checked through node states and
 * texts. Animated flows are driven by pulsing frames, pumping the platform's ThreadSyncContext, or
 * waiting on real time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
using ZALVETIA.Common.UI.UserInterface.Challenges.AztecDigChase;
using ZALVETIA.Common.UI.UserInterface.Challenges.PinkPantherChase;
using ZALVETIA.Common.UI.UserInterface.Challenges.StPatrickChase;
using ZALVETIA.Common.UserInterface.Challenges.July4;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon;
using ZALVETIA.Common.UI.UserInterface.Lobby.Items;
using ZALVETIA.Common.UserInterface.LotteryTickets;
using ZALVETIA.Common.UserInterface.Overlay;
using static Lobby.Tests.BlankScene;

namespace Lobby.Tests
{
    /// <summary>
    /// Each test makes its own platform, SlotsGame, temporary folder, content provider and
    /// container, so popups and settings never carry over between tests.
    /// </summary>
    public class ChaseTests
    {
        /// <summary>
        /// The autumn chase popup's and its info tooltip's blank placeholder scenes.
        /// </summary>
        private sealed class ChaseScenes : GameIconTests.PackagedScenes
        {
            /// <summary>
            /// The game that every placeholder node is built with.
            /// </summary>
            private readonly Game _game;

            public ChaseScenes(Game game) : base(game)
            {
                _game = game;
            }

            /// <summary>
            /// Matches the exact scene path. Several paths share one case where the chases use the
            /// same tree, and any path not listed falls through to null.
            /// </summary>
            protected override AbstractNode Scene(string name)
            {
                switch (name)
                {
                    // Autumn popup: progressStates switches between progress and complete and
                    // holds the bar and the two counter texts the test reads. tooltipsPlaceholder
                    // is where the info button's tooltip is added.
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
                    // Aztec dig: screens moves among screen_1 to screen_5, and each screen has its
                    // own digger, aztec then aztec_2 to aztec_5. map shows and hides over the
                    // paper that carries missionProgress, and map_btn is the button the test
                    // clicks to fold it.
                    case "AztecDig/AztecDigPopup/sceneMain.object":
                        // Each scene's digger walks from stand to stand.
                        ControlNode Digger(string id) => WithStates(Node(new ControlNode(_game), id), Enumerable.Range(1, 10)
                            .SelectMany(i => new[] { "transition_" + i, "stand_" + i }).Append("default").ToArray());
                        // Every digger gets 21 states: transition_n and stand_n for n from 1 to
                        // 10, then default. The tests check stand_7 and stand_3.
                        return Node(new ContainerNode(_game), "root",
                            Node(new ControlNode(_game), "RootStm",
                                Node(new ContainerNode(_game), "bg",
                                    WithStates(Node(new ControlNode(_game), "screens",
                                        Node(new ContainerNode(_game), "way", Digger("aztec"), Digger("aztec_2"), Digger("aztec_3"), Digger("aztec_4"),
                                            Digger("aztec_5"))), "screen_1", "screen_2", "screen_3", "screen_4", "screen_5")),
                                WithStates(Node(new ControlNode(_game), "map",
                                    Node(new RenderStatesNode(_game), "Papper",
                                        Node(new ContainerNode(_game), "progress", Node(new ProgressBarNode(_game), "missionProgress")))), "default", "show", "hide"),
                                Node(new SpriteNode(_game, null), "info_panel_bg"),
                                Node(new ButtonNode(_game), "map_btn"),
                                WithStates(Node(new ControlNode(_game), "rope",
                                    Node(new ContainerNode(_game), "roll_top", Node(new ContainerNode(_game), "rope"))), "default", "show", "hide"),
                                Node(new ControlNode(_game), "counter",
                                    Node(new ContainerNode(_game), "ProgressIndicator",
                                        Node(new BitmapTextNode(_game, null), "ProgressIndicatortxt"),
                                        Node(new BitmapTextNode(_game, null), "ProgressIndicatorTotaltxt"))),
                                Node(new ButtonNode(_game), "CloseBtn"),
                                Node(new ControlNode(_game), "topStringContainer",
                                    Node(new ContainerNode(_game), "CoinsBalans",
                                        Node(new ContainerNode(_game), "CoinsNumber", Node(new BitmapTextNode(_game, null), "CoinsNumber"))),
                                    Node(new ButtonNode(_game), "chestBtn", Node(new ControlNode(_game), "chest"))),
                                Node(new ButtonNode(_game), "info"),
                                Node(new ContainerNode(_game), "tooltipsPlaceholder"),
                                WithStates(Node(new ControlNode(_game), "Timer",
                                    Node(new BitmapTextNode(_game, null), "timerTxtHours"),
                                    Node(new BitmapTextNode(_game, null), "timerTxtMinute"),
                                    Node(new BitmapTextNode(_game, null), "timerTxtSeconds")), "day", "hours")));
                    // July 4 popup: seven empty slots, line0 to line6, and starsHolder, which the
                    // popup fills with controls built from the line and star scenes below.
                    // ProgressIndicator and ChallengeProgress carry the completed count.
                    case "ChallengesJuly4/ChallengesJuly4Popup/challengePopup@.object":
                        return Node(new ContainerNode(_game), "root",
                            Node(new ControlNode(_game), "RootStm",
                                Node(new ContainerNode(_game), "line0"), Node(new ContainerNode(_game), "line1"), Node(new ContainerNode(_game), "line2"),
                                Node(new ContainerNode(_game), "line3"), Node(new ContainerNode(_game), "line4"), Node(new ContainerNode(_game), "line5"),
                                Node(new ContainerNode(_game), "line6"),
                                Node(new ControlNode(_game), "libertyDiscriptionTxtStates"),
                                Node(new ButtonNode(_game), "CloseBtn"),
                                Node(new ContainerNode(_game), "starsHolder"),
                                Node(new ProgressBarNode(_game), "ChallengeProgress"),
                                Node(new ControlNode(_game), "topStringContainer",
                                    Node(new ContainerNode(_game), "CoinsBalans", Node(new BitmapTextNode(_game, null), "CoinsNumber")),
                                    Node(new ButtonNode(_game), "ticketsBtn", Node(new ControlNode(_game), "tickets"),
                                        Node(new BitmapTextNode(_game, null), "ticketValueTxt"), Node(new BitmapTextNode(_game, null), "ticketAmount")),
                                    Node(new ButtonNode(_game), "chestBtn", Node(new ControlNode(_game), "chest"), Node(new ControlNode(_game), "rarity")),
                                    Node(new ContainerNode(_game), "chestPlaceholder")),
                                Node(new BitmapTextNode(_game, null), "Timer"),
                                Node(new BitmapTextNode(_game, null), "ProgressIndicator"),
                                Node(new ButtonNode(_game), "info"),
                                Node(new ContainerNode(_game), "tooltipsPlaceholder")));
                    // One mission line, with the number, value and reward texts inside lineStates,
                    // which switches between inProgress and complete.
                    case "ChallengesJuly4/ChallengesJuly4Popup/line.object":
                        return Node(new ContainerNode(_game), "root",
                            WithStates(Node(new ControlNode(_game), "lineStates",
                                Node(new BitmapTextNode(_game, null), "lineNumber"),
                                Node(new BitmapTextNode(_game, null), "missionValue"),
                                Node(new BitmapTextNode(_game, null), "reward")), "inProgress", "complete"));
                    // One flag star, which switches between starEmpty and starFull.
                    case "ChallengesJuly4/ChallengesJuly4Popup/star.object":
                        return Node(new ContainerNode(_game), "root", WithStates(Node(new ControlNode(_game), "iconsStatesContainer"), "starEmpty", "starFull"));
                    // St Patrick popup: bg holds only five screen states, covering the show and
                    // hide of the first two screens and the show of the third, which is all this
                    // test's progress reaches. The pot holds the clover counter, the total text
                    // and cleversParts. bubbleSpeech has hide, message1 and message7.
                    case "StPatrickChase/StPatrickChasePopup/sceneMain.object":
                        return Node(new ContainerNode(_game), "root", Node(new ControlNode(_game), "mainSound"),
                            Node(new ControlNode(_game), "RootStm",
                                WithStates(Node(new ControlNode(_game), "bg",
                                    Node(new ContainerNode(_game), "backShow1"), Node(new ContainerNode(_game), "backHide1"),
                                    Node(new ContainerNode(_game), "backShow2"), Node(new ContainerNode(_game), "backHide2"),
                                    Node(new ContainerNode(_game), "backShow3"), Node(new ContainerNode(_game), "backHide3"),
                                    Node(new ContainerNode(_game), "backShow4"), Node(new ContainerNode(_game), "backHide4"),
                                    Node(new ContainerNode(_game), "backShow5"), Node(new ContainerNode(_game), "backHide5"),
                                    Node(new ContainerNode(_game), "backShow6"), Node(new ControlNode(_game), "patrickStates"),
                                    WithStates(Node(new ControlNode(_game), "pot",
                                        Node(new ContainerNode(_game), "potContentAnim",
                                            WithStates(Node(new ControlNode(_game), "cleversParts"), "hide", "part1_anim", "part1_static", "part2_anim", "part2_static"),
                                            Node(new BitmapTextNode(_game, null), "totalValueText"),
                                            Node(new BitmapTextNode(_game, null), "cleverValueTxt"))), "static", "anim"),
                                    WithStates(Node(new ControlNode(_game), "bubbleSpeech"), "hide", "message1", "message7"),
                                    Node(new ControlNode(_game), "curtainTop", Node(new ControlNode(_game), "curtainsSwitch")),
                                    Node(new ControlNode(_game), "curtains",
                                        Node(new ControlNode(_game), "light",
                                            Node(new ContainerNode(_game), "curtainLeft", Node(new ControlNode(_game), "curtainsSpine")),
                                            Node(new ContainerNode(_game), "curtainRight", Node(new ControlNode(_game), "curtainsSpine"))),
                                        Node(new ControlNode(_game), "dark",
                                            Node(new ContainerNode(_game), "curtainsLeft", Node(new ControlNode(_game), "curtainsSpine")),
                                            Node(new ContainerNode(_game), "curtainsRight", Node(new ControlNode(_game), "curtainsSpine"))))),
                                    "backShow1", "backHide1", "backShow2", "backHide2", "backShow3"),
                                Node(new ContainerNode(_game), "topPanelHolder"),
                                Node(new ContainerNode(_game), "tooltipsPlaceholder"),
                                WithStates(Node(new ControlNode(_game), "flyingAnimationStates", Node(new ParticleNode(_game, null), "particlesState")),
                                    "hideAnimation", "showAnimation"),
                                Node(new ButtonNode(_game), "CloseBtn"),
                                Node(new ButtonNode(_game), "info")));
                    // Pink Panther popup: bg switches among five maps, each with static and anim.
                    // tooltip_progress gives three milestone rows, each with a done state, a value
                    // text and a coins text. The Badges path ends in ProgressBadge, and
                    // ProgressIndicator switches between short and long.
                    case "ValentinePinkPantherChase/PinkPantherChasePopup/sceneMain.object":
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
                    // All three chases share one info tooltip tree. Its four texts under
                    // tooltipAnimStates carry the scores, such as powerMissionsCompleteTxt0 for
                    // the power score.
                    case "ValentinePinkPantherChase/PinkPantherChasePopup/infoTooltip.object":
                    case "ChallengesJuly4/ChallengesJuly4Popup/infoTooltip.object":
                    case "AutumnChase/AutumnChasePopup/infoTooltip.object":
                        return Node(new ContainerNode(_game), "root",
                            WithStates(Node(new ControlNode(_game), "tooltipAnimStates",
                                Node(new BitmapTextNode(_game, null), "dailyMissionsCompleteTxt0"),
                                Node(new BitmapTextNode(_game, null), "explorerMissionsCompleteTxt0"),
                                Node(new BitmapTextNode(_game, null), "powerMissionsCompleteTxt0"),
                                Node(new BitmapTextNode(_game, null), "masterMissionsCompleteTxt0")), "hideInfo", "showInfo"));
                    // Both lobby buttons share one tree: btn is a ButtonNode with up and
                    // completed, next to the maintenance, lock and loading badges.
                    case "ValentinePinkPantherChase/LobbyButton/scenePinkPantherChaseBtn.object":
                    case "FeaturesIcons/AutumnChaseIcon/sceneAutumnChaseHalloweenBtn.object":
                        return Node(new ContainerNode(_game), "root",
                            WithStates(Node(new ButtonNode(_game), "btn"), "up", "completed"),
                            Node(new ControlNode(_game), "maintenanceBadge"), Node(new ControlNode(_game), "lockBadge"),
                            Node(new ControlNode(_game), "loadingBadge"));
                    // Lottery tooltip: timerHolder is the node that LotteryTopPanelTooltip exposes
                    // as TimerHolder.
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
                // Any path not matched above gets no scene.
                return null;
            }
        }

        /// <summary>
        /// The chase's services as the program registers them, the dynamic config naming the
        /// running chase by its text form and the features it turns on.
        /// </summary>
        private static IContainer Container(SlotsGame game, ChaseScenes scenes, ContentProvider content, string chase, JObject features = null, Slots.Common.DeviceInfo.IKeyValueStorage settings = null)
        {
            // The config holds only challenges.chase, which is the chase's text form such as
            // "autumn" or "aztecDig", and features, which is empty unless passed.
            var config = new DynamicConfig(new JObject { ["challenges"] = new JObject { ["chase"] = chase }, ["features"] = features ?? new JObject() }, "local");

            var builder = new ContainerBuilder();
            // The module brings the chase registrations the tests resolve:
            // IChallengeChaseScreenFactory and IAztecDigChaseProgressManager.
            builder.RegisterModule<ChallengeChaseModule>();
            // The same game instance answers requests for either SlotsGame or Game.
            builder.RegisterInstance(game).As<SlotsGame>().As<Game>();
            // The placeholder scenes are registered as the IDispatcher.
            builder.RegisterInstance(scenes).As<IDispatcher>();
            // Registered as singletons, so each container gives every component the same event
            // aggregator, component manager and overlay controller.
            builder.RegisterType<EventAggregator>().As<IEventAggregator>().SingleInstance();
            builder.RegisterType<ComponentManager>().As<IComponentManager>().SingleInstance();
            builder.RegisterType<LoadingOverlayController>().As<ILoadingOverlayController>().SingleInstance();
            builder.RegisterInstance(content).As<IContentProvider>();
            // The control factory the lottery tooltip test resolves, built by the container with
            // its own services.
            builder.RegisterType<UiControlFactory>().As<IUiControlFactory>().SingleInstance();
            builder.RegisterInstance(config).As<IDynamicConfig>();
            // Settings are registered only when passed. The Pink Panther, St Patrick and Aztec dig
            // tests pass one, since those chases keep a per-chase tooltip key in it.
            if (settings != null)
            {
                builder.RegisterInstance(settings);
            }
            // The indicators' image manager and the albums' badges: no popup asks for them.
            builder.Register<IChallengesImageManager>(c => throw new InvalidOperationException());
            builder.Register<IAlbumSpecialItemBadgeFactory>(c => throw new InvalidOperationException());
            // Each test disposes the built container through its using declaration.
            return builder.Build();
        }

        /// <summary>
        /// With chase "autumn" and HalloweenLobbyButton on, the factory gives AutumnChasePopup, the
        /// Halloween lobby button, and no summary popup. The popup's counters show the first
        /// mission's 150 of 400, and its tooltip shows the power score.
        /// </summary>
        [Fact]
        public async Task TheRunningChasesPopupOpensThroughTheContainersChaseFactory()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            // A new Guid per run keeps each test's folder apart from other runs and other tests.
            var folder = Path.Combine(Path.GetTempPath(), "lobby-chase-" + Guid.NewGuid());
            // The folders mirror the first two parts of the scene paths this test opens: the popup
            // and its tooltip, the lottery tooltip and the Halloween icon.
            Directory.CreateDirectory(Path.Combine(folder, "AutumnChase", "AutumnChasePopup"));
            Directory.CreateDirectory(Path.Combine(folder, "Lottery", "TopPanelTooltip"));
            Directory.CreateDirectory(Path.Combine(folder, "FeaturesIcons", "AutumnChaseIcon"));
            var scenes = new ChaseScenes(game);
            using var storage = new FileStorage(folder);
            // The content hierarchy is built from the placeholder scenes over the file storage.
            // The provider, storage and container are disposed by their using declarations when
            // the test ends.
            using var content = new ContentProvider(new ContentHierarchy(new ContentHierarchyBuilder(scenes).Build(storage), null));
            using var container = Container(game, scenes, content, "autumn", new JObject { ["HalloweenLobbyButton"] = true });

            var factory = container.Resolve<IChallengeChaseScreenFactory>();
            var popup = Assert.IsType<AutumnChasePopup>(await factory.CreateChasePopupAsync());

            // The counters read 150 and 400 from the first mission. The second mission has no
            // progress.
            var best = new ChallengeMission { Value = 400 };
            best.UpdateProgress(150);
            // A power score of 1200 is shown in the tooltip as "1,200", grouped by thousands.
            var challenge = new ChallengeInfo { Mission = { best, new ChallengeMission { Value = 100 } },
                ScoresData = new List<ChallengeScoresData> { new ChallengeScoresData { Type = ChallengeType.Power, Score = 1200 } } };
            // The data goes in before Open, and the texts are read once the popup is open.
            popup.InitializeData(challenge, new CountdownWrapper(), null, null, 0, false);
            popup.Open();

            Assert.True(popup.IsOpened);
            Assert.Equal("150", popup.SceneObject.FindById<BitmapTextNode>("progressValueTxt").TextRenderer.Text);
            Assert.Equal("400", popup.SceneObject.FindById<BitmapTextNode>("totalValueTxt").TextRenderer.Text);

            // The info button shows the chase's scores in the tooltip the container's controller builds.
            popup.SceneObject.FindById<ButtonNode>("info").DoClick();
            // One click adds exactly one child to tooltipsPlaceholder, and that child must be the
            // autumn tooltip control.
            var tooltip = Assert.IsType<AutumnChaseTooltipUiControl>(Assert.Single(popup.SceneObject.FindById<ContainerNode>("tooltipsPlaceholder").Children));
            Assert.Equal("1,200", tooltip.SceneObject.FindById<BitmapTextNode>("powerMissionsCompleteTxt0").TextRenderer.Text);

            // A control whose constructor takes the program's services (the lottery's tooltip, the
            // game) gets them from the container through the program's control factory.
            var lotteryTooltip = container.Resolve<IUiControlFactory>().CreateAndInitialize<LotteryTopPanelTooltip>();
            // The tooltip's TimerHolder has the id from the Lottery/TopPanelTooltip placeholder
            // tree.
            Assert.Equal("timerHolder", lotteryTooltip.TimerHolder.Id);

            // The Halloween button stands for the autumn chase's while the config turns it on.
            Assert.IsType<LobbyAutumnChaseHalloweenButton>(await factory.CreateLobbyButtonAsync());

            // No finished chase named: no summary popup.
            Assert.Null(await factory.CreateSummaryPopupAsync());
            // The popup is not under a using declaration, so it is disposed by hand before the
            // temporary folder is removed with its contents.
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
            // The chase named "valentinePanther", with no features turned on.
            using var container = Container(game, scenes, content, "valentinePanther");

            // The button's scene name holds the variant's placeholder ({PinkPantherChase}), which
            // the factory fills with the Valentine variant's base path.
            var button = Assert.IsType<LobbyPinkPantherChaseButton>(await container.Resolve<IChallengeChaseScreenFactory>().CreateLobbyButtonAsync());
            // SetCompleteState moves btn into the Completed state named in
            // LobbyAutumnChaseButton.States, which the Pink Panther button also uses.
            button.SetCompleteState();
            Assert.True(button.Button.IsInState(LobbyAutumnChaseButton.States.Completed));
            button.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>The device's settings, in memory.</summary>
        private sealed class Settings : Dictionary<string, object>, Slots.Common.DeviceInfo.IKeyValueStorage
        {
            /// <summary>
            /// Reports whether the key has ever been put.
            /// </summary>
            public bool Contains(string key) => ContainsKey(key);
            /// <summary>
            /// Puts the value under the key, replacing any earlier value.
            /// </summary>
            public void Put<T>(string key, T value) => this[key] = value;
            /// <summary>
            /// Returns the stored object cast to T, or defaultValue when the key is absent.
            /// </summary>
            public T Get<T>(string key, T defaultValue) => TryGetValue(key, out var value) ? (T)value : defaultValue;
        }

        /// <summary>
        /// With progress 30 of 80, the popup shows the third map and the milestone rows for 10, 25
        /// and 50, and shows the reward coins. Once opened, it counts up to 30 on the frames and
        /// keeps its close button hidden on this first open.
        /// </summary>
        [Fact]
        public async Task TheValentinePinkPanthersPopupShowsTheMapOfItsProgressAndCountsUpToIt()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            var folder = Path.Combine(Path.GetTempPath(), "lobby-chase-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(folder, "ValentinePinkPantherChase", "PinkPantherChasePopup"));
            var scenes = new ChaseScenes(game);
            using var storage = new FileStorage(folder);
            using var content = new ContentProvider(new ContentHierarchy(new ContentHierarchyBuilder(scenes).Build(storage), null));
            // A fresh, empty Settings has no tooltip key, so this counts as the chase's first
            // open.
            using var container = Container(game, scenes, content, "valentinePanther", settings: new Settings());

            var popup = Assert.IsType<PinkPantherChasePopup>(await container.Resolve<IChallengeChaseScreenFactory>().CreateChasePopupAsync());
            var challenge = new ChallengeInfo { ChallengeId = 7, Reward = { Coins = 1500000 } };
            // The missions are listed out of value order. Each mission's progress is min(value,
            // 30), giving 25, 10, 30 and 30.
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
            // progress_txt_1 reads 10 even though 25 is listed first, so the rows follow the
            // missions sorted by value: 10, 25, 50.
            Assert.Equal("10", scene.FindById<BitmapTextNode>("progress_txt_1").TextRenderer.Text);
            // The 50 mission's 3000 coins are shown in abbreviated form.
            Assert.Equal("3K", scene.FindById<BitmapTextNode>("coins_txt_3").TextRenderer.Text);
            Assert.True(scene.FindById<ControlNode>("done_2").IsInState("done"));
            Assert.True(scene.FindById<ControlNode>("done_3").IsInState("progress"));
            // CoinsNumber shows the challenge's reward coins, 1500000, grouped by thousands.
            Assert.Equal("1,500,000", scene.FindById<BitmapTextNode>("CoinsNumber").TextRenderer.Text);

            // Opened, the counter counts up to the progress on the game's frames; the first open of the chase holds
            // its close button back for the info tooltip.
            popup.Open();
            // The close button is hidden on this first open, while Settings has no
            // PinkPantherChase_7 key.
            Assert.True(scene.FindById<ButtonNode>("CloseBtn").Hidden);
            // 199 pulses of 16 give the count-up time to reach the progress.
            for (uint frame = 1; frame < 200; frame++)
            {
                game.FramePulse.Pulsate(frame, 16f);
            }
            Assert.Equal("30", scene.FindById<BitmapTextNode>("ProgressIndicatortxt").TextRenderer.Text);
            Assert.Equal("80", scene.FindById<BitmapTextNode>("ProgressIndicatorTotaltxt").TextRenderer.Text);
            // The badge holds the raw progress, 30, not a fraction of 80.
            Assert.Equal(30, scene.FindById<ProgressBarNode>("ProgressBadge").Numeric.Value);
            Assert.True(scene.FindById<ControlNode>("ProgressIndicator").IsInState("long"));

            // Its info button shows the scores in the tooltip of the variant's scene.
            scene.FindById<ButtonNode>("info").DoClick();
            Assert.IsType<PinkPantherChaseTooltipUiControl>(Assert.Single(scene.FindById<ContainerNode>("tooltipsPlaceholder").Children));
            popup.Close();
            popup.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Reopening after a close during the first-open wait starts the wait again. It ends by
        /// adding the info tooltip and storing PinkPantherChase_7 in the settings.
        /// </summary>
        [Fact]
        public async Task ThePinkPanthersPopupClosedDuringItsFirstRunWaitShowsTheInfoTooltipWhenOpenedAgain()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            var folder = Path.Combine(Path.GetTempPath(), "lobby-chase-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(folder, "ValentinePinkPantherChase", "PinkPantherChasePopup"));
            var scenes = new ChaseScenes(game);
            using var storage = new FileStorage(folder);
            using var content = new ContentProvider(new ContentHierarchy(new ContentHierarchyBuilder(scenes).Build(storage), null));
            // The settings are kept in a variable so the test can poll them for the tooltip key.
            var settings = new Settings();
            using var container = Container(game, scenes, content, "valentinePanther", settings: settings);

            var popup = Assert.IsType<PinkPantherChasePopup>(await container.Resolve<IChallengeChaseScreenFactory>().CreateChasePopupAsync());
            var challenge = new ChallengeInfo { ChallengeId = 7, Reward = { Coins = 1500000 } };
            // Each mission has 1000 coins, and progress is min(value, 30): 10, 25, 30 and 30.
            foreach (var value in new[] { 10.0, 25.0, 50.0, 80.0 })
            {
                var mission = new ChallengeMission { Value = value, Coins = 1000 };
                mission.UpdateProgress(Math.Min(value, 30));
                challenge.Mission.Add(mission);
            }
            popup.InitializeData(challenge, new CountdownWrapper(), null, null, 0, false);
            var scene = popup.SceneObject;

            // Closed during the first run's wait, then opened again: the wait runs again and ends
            // on the info tooltip, which is stored as shown.
            popup.Open();
            popup.Close();
            popup.Open();
            Assert.True(scene.FindById<ButtonNode>("CloseBtn").Hidden);
            // No frames are pulsed here, so the wait is polled on real time, up to 12 s in 100 ms
            // steps. The key joins the chase's name with ChallengeId 7.
            for (var waited = 0; waited < 12000 && !settings.ContainsKey("PinkPantherChase_7"); waited += 100)
            {
                await Task.Delay(100);
            }
            // This fails if the loop ran out before the key appeared.
            Assert.True(settings.ContainsKey("PinkPantherChase_7"));
            Assert.IsType<PinkPantherChaseTooltipUiControl>(Assert.Single(scene.FindById<ContainerNode>("tooltipsPlaceholder").Children));
            popup.Close();
            popup.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The popup first shows the screen the progress stood on before the gain, then counts the
        /// gain into the pot. Once the whole progress passes that screen's milestone, it hides the
        /// screen and shows a new bubble. The close button stays visible because the tooltip key is
        /// preset.
        /// </summary>
        [Fact]
        public async Task TheStPatricksPopupShowsTheScreenBeforeTheGainAndLeavesItOnceTheGainPassesItsMilestone()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            var folder = Path.Combine(Path.GetTempPath(), "lobby-chase-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(folder, "StPatrickChase", "StPatrickChasePopup"));
            var scenes = new ChaseScenes(game);
            using var storage = new FileStorage(folder);
            using var content = new ContentProvider(new ContentHierarchy(new ContentHierarchyBuilder(scenes).Build(storage), null));
            // The chase's tooltip has shown once already.
            var settings = new Settings { ["StPatrickChase_7"] = true };
            using var container = Container(game, scenes, content, "stPatrick", settings: settings);

            var popup = Assert.IsType<StPatrickChasePopup>(await container.Resolve<IChallengeChaseScreenFactory>().CreateChasePopupAsync());
            var challenge = new ChallengeInfo { ChallengeId = 7 };
            // Progress is min(value, 30): 10, 25, 30, 30, 30 and 30. The last value, 200, is the
            // total shown in totalValueText.
            foreach (var value in new[] { 10.0, 25.0, 50.0, 80.0, 120.0, 200.0 })
            {
                var mission = new ChallengeMission { Value = value, Coins = value < 200 ? 1000 : 0 };
                mission.UpdateProgress(Math.Min(value, 30));
                challenge.Mission.Add(mission);
            }
            var updated = 0;
            // Counts UpdateProgress events; the test waits for the first one before checking the
            // clovers' state.
            popup.UpdateProgress += () => updated++;
            // 30 now, 10 of it gained since the last showing: the second screen, [10, 25), is shown first.
            popup.InitializeData(challenge, new CountdownWrapper(), null, null, 10, false);
            var scene = popup.SceneObject;
            // The game's frames, the popup's own too as the game pulses it on the screen, until a thing is done (the
            // popup's flow goes on off the game's thread).
            uint frame = 0;
            // Runs at most 1000 rounds. Each round pulses the game and the popup with the same
            // frame number and sleeps 1 ms, so work on other threads can advance. If done never
            // turns true it returns quietly, leaving the next assertion to fail.
            void Until(Func<bool> done)
            {
                for (int i = 0; i < 1000 && !done(); i++)
                {
                    game.FramePulse.Pulsate(++frame, 16f);
                    ((ManualFramePulse)popup.FramePulse).Pulsate(frame, 16f);
                    System.Threading.Thread.Sleep(1);
                }
            }
            popup.Open();
            // Before the gain the counter shows 30 - 10 = 20.
            Assert.Equal("20", scene.FindById<BitmapTextNode>("cleverValueTxt").TextRenderer.Text);
            Assert.Equal("200", scene.FindById<BitmapTextNode>("totalValueText").TextRenderer.Text);
            var parts = scene.FindById<ControlNode>("cleversParts");
            Until(() => updated > 0);
            Assert.True(parts.IsInState("part1_static"));

            // The clovers have flown into the pot; its counter changes to the whole progress as its animation tells.
            scene.FindById<ContainerNode>("potContentAnim").SendEvent(new Evtero.Events.SignalEvent(null, "cloverAmountChange"));
            // After the signal the counter shows the whole progress, 30, and the clovers play
            // their animation.
            Assert.Equal("30", scene.FindById<BitmapTextNode>("cleverValueTxt").TextRenderer.Text);
            Assert.True(parts.IsInState("part1_anim"));

            // 30 passes the screen's milestone (25): after a pause on the game's frames the screen plays its hide, then
            // its bubble.
            var bg = scene.FindById<ControlNode>("bg");
            // The loop below ends on message7, by which time bg should have reached backHide2, the
            // hide of the second screen.
            var bubble = scene.FindById<ControlNode>("bubbleSpeech");
            Until(() => bubble.IsInState("message7"));
            Assert.True(bg.IsInState("backHide2"));
            Assert.True(bubble.IsInState("message7"));
            // The close button is visible because StPatrickChase_7 was already set, so no
            // first-open tooltip holds it back.
            Assert.False(scene.FindById<ButtonNode>("CloseBtn").Hidden);
            popup.Close();
            popup.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// For chase "liberty", the popup shows 1 of 3 completed and lists the missions sorted by
        /// value, one per line slot. The flag's stars are filled from a mission's progress.
        /// </summary>
        [Fact]
        public async Task TheJuly4PopupListsItsMissionsAndFillsItsFlagsStarsWithTheFlagMissionsProgress()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            var folder = Path.Combine(Path.GetTempPath(), "lobby-chase-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(folder, "ChallengesJuly4", "ChallengesJuly4Popup"));
            var scenes = new ChaseScenes(game);
            using var storage = new FileStorage(folder);
            using var content = new ContentProvider(new ContentHierarchy(new ContentHierarchyBuilder(scenes).Build(storage), null));
            using var container = Container(game, scenes, content, "liberty");

            var popup = Assert.IsType<ChallengeJuly4Popup>(await container.Resolve<IChallengeChaseScreenFactory>().CreateChasePopupAsync());
            // ProgressIndicator reads CompletedMissions/MissionsToComplete, "1/3", and the bar's
            // value is the completed count, 1.
            var challenge = new ChallengeInfo { MissionsToComplete = 3, CompletedMissions = 1, Reward = { Coins = 2500 } };
            // The missions are listed out of value order, with coins at value × 100: 5000, 500 and
            // 2000.
            foreach (var (value, progress) in new[] { (50.0, 12.0), (5.0, 5.0), (20.0, 12.0) })
            {
                var mission = new ChallengeMission { Value = value, Coins = value * 100 };
                mission.UpdateProgress(progress);
                challenge.Mission.Add(mission);
            }
            popup.InitializeData(challenge, new CountdownWrapper(), null, null, 0, false);
            var scene = popup.SceneObject;

            Assert.Equal("1/3", scene.FindById<BitmapTextNode>("ProgressIndicator").TextRenderer.Text);
            Assert.Equal(1, scene.FindById<ProgressBarNode>("ChallengeProgress").Numeric.Value);
            // The missions in their goals' order, one a line: the first done.
            var first = Assert.IsType<ChallengeJuly4LineUiControl>(Assert.Single(scene.FindById<ContainerNode>("line0").Children));
            Assert.Equal("1", first.SceneObject.FindById<BitmapTextNode>("lineNumber").TextRenderer.Text);
            Assert.Equal("5", first.SceneObject.FindById<BitmapTextNode>("missionValue").TextRenderer.Text);
            Assert.True(first.SceneObject.FindById<ControlNode>("lineStates").IsInState("complete"));
            // line2 holds the 50 mission, which is in progress at 12 of 50.
            var third = Assert.IsType<ChallengeJuly4LineUiControl>(Assert.Single(scene.FindById<ContainerNode>("line2").Children));
            Assert.Equal("50", third.SceneObject.FindById<BitmapTextNode>("missionValue").TextRenderer.Text);
            Assert.True(third.SceneObject.FindById<ControlNode>("lineStates").IsInState("inProgress"));
            // Three missions fill line0 to line2, so line3 stays empty.
            Assert.Empty(scene.FindById<ContainerNode>("line3").Children);

            // The flag: 50 stars in nine rows, the first 12 full (the 50 mission's progress).
            var stars = scene.FindById<ContainerNode>("starsHolder").FindByType<ChallengeJuly4StarUiControl>().ToList();
            // FindByType collects every star control under starsHolder, whatever row it sits in.
            Assert.Equal(50, stars.Count);
            Assert.Equal(12, stars.Count(star => star.SceneObject.FindById<ControlNode>("iconsStatesContainer").IsInState("starFull")));
            popup.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The popup's digger walks from the progress the progress manager last stored. Each
        /// milestone passed raises MilestoneComplete and moves to the next screen. The manager
        /// keeps the new progress for the next popup.
        /// </summary>
        [Fact]
        public async Task TheAztecDigPopupWalksItsDiggerFromTheProgressItLastShowedThroughTheMilestonesPassed()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            // Taken after the platform is made and before the context is cleared, this is the
            // platform's ThreadSyncContext. Process later runs what the popups posted to it.
            var gameLoop = (Evtero.Threading.ThreadSyncContext)System.Threading.SynchronizationContext.Current;
            using var game = new SlotsGame(platform);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            var folder = Path.Combine(Path.GetTempPath(), "lobby-chase-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(folder, "AztecDig", "AztecDigPopup"));
            var scenes = new ChaseScenes(game);
            using var storage = new FileStorage(folder);
            using var content = new ContentProvider(new ContentHierarchy(new ContentHierarchyBuilder(scenes).Build(storage), null));
            // The chase's tooltip has shown once already.
            using var container = Container(game, scenes, content, "aztecDig", settings: new Settings { ["AztecDigChase_7"] = true });
            // Both popups come from this one factory and container, so they share one progress
            // manager.
            var factory = container.Resolve<IChallengeChaseScreenFactory>();

            // Makes a new popup for missions 10 to 50, each capped at the given progress.
            // MilestoneComplete records each milestone's value and completes at once, so the walk
            // never waits.
            async Task<AztecDigChasePopup> Open(double progress, List<double> milestones)
            {
                var popup = Assert.IsType<AztecDigChasePopup>(await factory.CreateChasePopupAsync());
                var challenge = new ChallengeInfo { ChallengeId = 7 };
                foreach (var value in new[] { 10.0, 20.0, 30.0, 40.0, 50.0 })
                {
                    var mission = new ChallengeMission { Value = value, Coins = 1000 };
                    mission.UpdateProgress(Math.Min(value, progress));
                    challenge.Mission.Add(mission);
                }
                popup.MilestoneComplete += mission => { milestones.Add(mission.Value); return Task.CompletedTask; };
                popup.InitializeData(challenge, new CountdownWrapper(), null, null, 0, false);
                popup.Open();
                // The game's thread takes the states posted to the diggers.
                gameLoop.Process();
                return popup;
            }

            // The first open walks nowhere: the digger stands at 7 in the first scene, the map shown.
            var milestones = new List<double>();
            // At 7 no milestone of 10 is passed, so the digger stands at 7 in the first screen.
            var first = await Open(7, milestones);
            Assert.True(first.SceneObject.FindById<ControlNode>("aztec").IsInState("stand_7"));
            Assert.True(first.SceneObject.FindById<ControlNode>("map").IsInState("show"));
            Assert.Empty(milestones);
            first.Close();
            first.Dispose();

            // At 23 the next popup walks from 8 on: the milestones of 10 and 20 told, each a scene on, the digger of
            // the third scene standing at 3.
            var second = await Open(23, milestones);
            // The walk from 8 to 23 passes 10 and 20, so it moves two screens on, to screen_3. The
            // third screen's digger stands at 23 - 20 = 3.
            Assert.Equal(new[] { 10.0, 20.0 }, milestones);
            Assert.True(second.SceneObject.FindById<ControlNode>("screens").IsInState("screen_3"));
            Assert.True(second.SceneObject.FindById<ControlNode>("aztec_3").IsInState("stand_3"));
            // The manager, shared through the container, now holds the second popup's progress.
            Assert.Equal(23, container.Resolve<IAztecDigChaseProgressManager>().LastKnownProgress);
            // The new scene showed the map; its button folds it away.
            var map = second.SceneObject.FindById<ControlNode>("map");
            // Clicking map_btn moves the map from show to hide.
            Assert.True(map.IsInState("show"));
            second.SceneObject.FindById<ButtonNode>("map_btn").DoClick();
            Assert.True(map.IsInState("hide"));
            second.Close();
            second.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The progress manager keeps the last step a walk finished. A popup closed while waiting
        /// on a milestone leaves it at that milestone, and the next popup walks on from there.
        /// </summary>
        [Fact]
        public async Task TheAztecDigPopupClosedMidWalkWalksOnFromTheLastStepItFinishedOnTheNextOpen()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            var gameLoop = (Evtero.Threading.ThreadSyncContext)System.Threading.SynchronizationContext.Current;
            using var game = new SlotsGame(platform);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            var folder = Path.Combine(Path.GetTempPath(), "lobby-chase-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(folder, "AztecDig", "AztecDigPopup"));
            var scenes = new ChaseScenes(game);
            using var storage = new FileStorage(folder);
            using var content = new ContentProvider(new ContentHierarchy(new ContentHierarchyBuilder(scenes).Build(storage), null));
            using var container = Container(game, scenes, content, "aztecDig", settings: new Settings { ["AztecDigChase_7"] = true });
            var factory = container.Resolve<IChallengeChaseScreenFactory>();
            // Setting 7 on the manager before any popup gives the walk its starting point without
            // a first open.
            var progressManager = container.Resolve<IAztecDigChaseProgressManager>();
            progressManager.UpdateProgress(7);

            var milestones = new List<double>();
            // MilestoneComplete records the value and returns whatever milestoneShown gives, so
            // each call to Open decides whether the walk may go on.
            async Task<AztecDigChasePopup> Open(Func<Task> milestoneShown)
            {
                var popup = Assert.IsType<AztecDigChasePopup>(await factory.CreateChasePopupAsync());
                var challenge = new ChallengeInfo { ChallengeId = 7 };
                foreach (var value in new[] { 10.0, 20.0, 30.0, 40.0, 50.0 })
                {
                    var mission = new ChallengeMission { Value = value, Coins = 1000 };
                    mission.UpdateProgress(Math.Min(value, 23));
                    challenge.Mission.Add(mission);
                }
                popup.MilestoneComplete += mission => { milestones.Add(mission.Value); return milestoneShown(); };
                popup.InitializeData(challenge, new CountdownWrapper(), null, null, 0, false);
                popup.Open();
                gameLoop.Process();
                return popup;
            }

            // The walk from 7 to 23 waits on the milestone of 10, and the popup goes away there.
            var first = await Open(() => new TaskCompletionSource().Task);
            // A TaskCompletionSource that is never completed gives a task that never finishes, so
            // the walk stops at the milestone of 10.
            Assert.Equal(new[] { 10.0 }, milestones);
            first.Close();
            first.Dispose();
            // Running the posted work after disposal lets the manager settle on the last finished
            // step, 10.
            gameLoop.Process();
            Assert.Equal(10, progressManager.LastKnownProgress);

            // The next popup walks on from 10 and tells the milestone of 20 that the first never reached.
            var second = await Open(() => Task.CompletedTask);
            // Completed tasks let the walk run from 10 to 23, adding only the milestone of 20.
            Assert.Equal(new[] { 10.0, 20.0 }, milestones);
            Assert.Equal(23, progressManager.LastKnownProgress);
            second.Close();
            second.Dispose();
            Directory.Delete(folder, true);
        }
    }
}
