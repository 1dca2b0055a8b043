/*
 * Checks the board-game features end to end on a null platform: blank placeholder scenes supply
 * the content, a Features double turns features on as the server would, and an Autofac container
 * wires the real factories, resolver and controller. The resolver picks a factory by the enabled
 * features and changes it when the features event fires; tests then load the welcome popup, the
 * Infinity map, the board panel and the Lornetra board through it. Each test creates a temporary
 * folder holding only the scene folders it loads, builds the content hierarchy over it and deletes
 * the folder at the end. The Lornetra test advances its animations by pulsing the game's frames
 * itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using ContentSystem;
using Evtero;
using Evtero.Ext;
using Evtero.Platform.Null;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Evtero.Storage;
using Slots.Common;
using Slots.Common.API;
using Slots.Common.API.Model.InfinityChallenge;
using Slots.Common.FeatureChecker;
using Slots.Common.Models;
using Slots.Common.Scene.Components;
using Slots.Common.Screen;
using Xunit;
using ZALVETIA.Common.Model;
using ZALVETIA.Common.Managers.Challenges.BoardGames;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Wheel.UiControl;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.InfinityGame;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.InfinityGame.Boards;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.Base;
using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.BoardUI.Boards;
using ZALVETIA.Common.UI.UserInterface.OctopusTreasure.Base;
using ZALVETIA.Common.UI.UserInterface.SetInStone.Base;
using ZALVETIA.Common.UserInterface.Challenges;
using ZALVETIA.Common.UserInterface.Popups.Buy.Coins;
using static Lobby.Tests.BlankScene;

namespace Lobby.Tests
{
    public class BoardGameTests
    {
        /// <summary>
        /// The set in stone game's welcome popup and its coins reward, blank placeholder scenes.
        /// </summary>
        private sealed class BoardScenes : GameIconTests.PackagedScenes
        {
            private readonly Game _game;

            public BoardScenes(Game game) : base(game)
            {
                _game = game;
            }

            /// <summary>
            /// Returns a blank tree for each scene path a test loads, with the ids and states its
            /// control looks up, and null for any other path.
            /// </summary>
            protected override AbstractNode Scene(string name)
            {
                switch (name)
                {
                    // The popup's rewardLine switches between no_benefit and benefit, holding a
                    // benefits branch with a holder for attached rewards and a noBenefits branch;
                    // both carry a rewardTxt.
                    case "SetInStone/WelcomePopup/sceneWelcomePopup.object":
                        var benefits = Node(new ContainerNode(_game), "benefits",
                            Node(new ContainerNode(_game), "benefitHolder"), Node(new BitmapTextNode(_game, null), "rewardTxt"));
                        var noBenefits = Node(new ContainerNode(_game), "noBenefits", Node(new BitmapTextNode(_game, null), "rewardTxt"));
                        return Node(new ContainerNode(_game), "root",
                            WithStates(Node(new ControlNode(_game), "sceneWelcomePopupRoot",
                                Node(new ContainerNode(_game), "bgHolder"), Node(new ContainerNode(_game), "logoHolder"),
                                WithStates(Node(new ControlNode(_game), "skipCardBar", Node(new ContainerNode(_game), "skipParticlesStartHolder")), "off", "on"),
                                Node(new ButtonNode(_game), "OkBtn", Node(new BitmapTextNode(_game, null), "OkBtnTxt")),
                                WithStates(Node(new ControlNode(_game), "rewardLine", benefits, noBenefits), "no_benefit", "benefit"),
                                Node(new LayeredBitmap2TextNode(_game, null), "secondLineTxt"),
                                Node(new BitmapTextNode(_game, null), "boardNameTxt"),
                                Node(new ButtonNode(_game), "CloseBtn")), "show", "hide"));
                    case "SetInStone/WelcomePopup/coins.object":
                        // The coins reward: its amount text is boardRewardAmount.
                        return Node(new TextLayoutElementNode(_game), "root", Node(new BitmapTextNode(_game, null), "boardRewardAmount"));
                    case "FourElementsInfinity/Map/sceneMap.object":
                        // The map's bgSound is muted while a board panel is open over it and
                        // playing otherwise; timerTxt shows the time left.
                        return Node(new ContainerNode(_game), "root",
                            Node(new ContainerNode(_game), "locationHolder"), Node(new BitmapTextNode(_game, null), "timerTxt"),
                            Node(new BitmapTextNode(_game, null), "rewardTxt"), Node(new ContainerNode(_game), "badgesHolder"),
                            Node(new ButtonNode(_game), "closeBtn"), Node(new ButtonNode(_game), "tutorialBtn"),
                            WithStates(Node(new ControlNode(_game), "bgSound"), "play", "mute"));
                    // The Lornetra board the second-board test loads: spots spot_0 to spot_27 and
                    // a missionProgress bar whose value the test reads.
                    case "LornetraBoardGame/Boards/sceneBoard_1.object":
                        return Node(new ContainerNode(_game), "root",
                            Enumerable.Range(0, 28).Select(i => (AbstractNode)Node(new ControlNode(_game), "spot_" + i)).Concat(new AbstractNode[]
                            {
                                Node(new ControlNode(_game), "lornetra_placeholder"),
                                WithStates(Node(new ControlNode(_game), "progress",
                                    Node(new ProgressBarNode(_game), "missionProgress",
                                        WithStates(Node(new ControlNode(_game), "glow"), "default", "start_glow", "hide_glow")),
                                    Node(new RenderStatesNode(_game), "gdfgda")), "progressDecrease", "progressIncrease"),
                                Node(new ControlNode(_game), "dices", Node(new ControlNode(_game), "dicesContainer", Node(new ControlNode(_game), "dicesHolder"))),
                                Node(new ControlNode(_game), "startSpotAnim", Node(new ControlNode(_game), "playerHolder")),
                                Node(new ControlNode(_game), "cardWinVideo"), Node(new ControlNode(_game), "missionCardHolder"),
                                Node(new ControlNode(_game), "bgSound")
                            }).ToArray());
                    case "LornetraBoardGame/Lornetra/sceneLornetra.object":
                        // The character's states run idle, hit, flyOut and out; the test sees idle
                        // between hits and out after the last.
                        return Node(new ContainerNode(_game), "root",
                            WithStates(Node(new ControlNode(_game), "character"), "idle", "hit", "flyOut", "out"));
                    case "FourElementsInfinity/Boards/sceneBoard_3.object":
                        // Board 3 of the Infinity game, the one the panel test plays.
                        return Node(new ContainerNode(_game), "root", WithStates(Node(new ControlNode(_game), "bgSound"), "play", "mute"),
                            Node(new ControlNode(_game), "startSpotAnim", Node(new ControlNode(_game), "playerHolder")));
                    case "InfinityCommon/BoardCommon/sceneWheel16.object":
                        // Sixteen wedges, wedge_1 to wedge_16, loaded for the panel test whose
                        // boards have 16 segments.
                        return Node(new ContainerNode(_game), "root", Node(new ControlNode(_game), "wheelSound"),
                            Node(new ControlNode(_game), "wheel", Enumerable.Range(1, 16).Select(i => (AbstractNode)Node(new ControlNode(_game), "wedge_" + i)).ToArray()));
                    case "FourElementsInfinity/BoardCommon/scene.object":
                        // The board panel: boardHolder and wheelHolder receive the board and wheel
                        // controls, mapButton returns to the map, and boardRewardTitle shows the
                        // realm, AirRealm or FireRealm.
                        return Node(new ContainerNode(_game), "root", Node(new ControlNode(_game), "PuzzleInfinityBoardCommon",
                            Node(new BoundsLayoutElementNode(_game), "contentScale", Node(new ControlNode(_game), "boardHolder")),
                            Node(new ControlNode(_game), "wheelContainer", Node(new ContainerNode(_game), "wheelHolder"), Node(new ControlNode(_game), "wedgeValue"),
                                WithStates(Node(new ControlNode(_game), "getToFinishArrow"), "on", "off")),
                            Node(new ControlNode(_game), "wheelButton", Node(new ButtonNode(_game), "spinButton"), Node(new ButtonNode(_game), "stopButton")),
                            Node(new ButtonNode(_game), "CloseBtn"), Node(new ButtonNode(_game), "mapButton"),
                            Node(new ButtonNode(_game), "skipMissionButton", Node(new ControlNode(_game), "skipPriceRibbon"), Node(new ControlNode(_game), "tooltip_skip"),
                                Node(new ControlNode(_game), "commonSkipNotification", Node(new BitmapTextNode(_game, null), "commonSkipNotificationTxt"))),
                            WithStates(Node(new ControlNode(_game), "prizePanel", WithStates(Node(new ControlNode(_game), "boardRewardTitle"), "AirRealm", "FireRealm")), "anim")));
                    case "FourElementsInfinity/Map/page0Item.object":
                        // The map's location page: six locations, each with a button boardButton_0
                        // to boardButton_5 in the init, dis, up or completed state; the map test
                        // finds the button for boards[1] at boardButton_1.
                        return Node(new ContainerNode(_game), "root", Node(new ControlNode(_game), "main_scene",
                            Enumerable.Range(0, 6).Select(i => (AbstractNode)Node(new ControlNode(_game), "loc_" + i,
                                WithStates(Node(new ButtonNode(_game), "boardButton_" + i), "init", "dis", "up", "completed"))).ToArray()));
                }
                return null;
            }
        }

        /// <summary>The features the server turns on, told as they change.</summary>
        private sealed class Features : IFeaturesChecker, IResourceManager
        {
            /// <summary>
            /// Features currently on; a set, so enabling twice keeps one entry.
            /// </summary>
            private readonly HashSet<FeatureType> _enabled = new HashSet<FeatureType>();

            public event Action OnFeaturesStatusUpdated;

            public bool IsEnabled(FeatureType feature) => _enabled.Contains(feature);

            public void Enable(FeatureType feature)
            {
                _enabled.Add(feature);
                // Raised on every Enable, even for a feature already on; the resolver reacts to it
                // by choosing its factory again.
                OnFeaturesStatusUpdated?.Invoke();
            }
        }

        /// <summary>The remote assets, badges and benefit icons: the welcome popup asks for none.</summary>
        private sealed class Unused : IDynamicAssetsService, IAlbumSpecialItemBadgeFactory, IBenefitIconsUiControlFactory
        {
            /// <summary>
            /// Every member throws, so a test fails at once if a control it drives asks for remote
            /// assets, badges or benefit icons.
            /// </summary>
            public WebImageLoader ImageLoader => throw new NotSupportedException();

            public Task<IDictionary<string, string>> GetAssetsAsync(int assetsId, IEnumerable<string> names, CancellationToken token = default) => throw new NotSupportedException();

            public Task<AlbumSpecialItemBadgeUiControl> GetSpecialItem(SpecialItemBadgeSize badgeSize = SpecialItemBadgeSize.Regular, CancellationToken token = default) => throw new NotSupportedException();

            public Task<LayoutElementUiControl> GetBenefitIconUiControl(BenefitIconType type, int value, BenefitIconUiControlSize size) => throw new NotSupportedException();

            public Task<LayoutElementUiControl> GetContestIconUiControl() => throw new NotSupportedException();
        }

        /// <summary>
        /// The board games' factories and their resolver as the program would register them.
        /// </summary>
        private static IContainer Container(SlotsGame game, BoardScenes scenes, ContentProvider content, Features features)
        {
            // One instance serves all three interfaces it answers for.
            var unused = new Unused();
            var builder = new ContainerBuilder();
            // Registered under both SlotsGame and Game, so either can be resolved.
            builder.RegisterInstance(game).As<SlotsGame>().As<Game>();
            builder.RegisterInstance(scenes).As<IDispatcher>();
            // A single aggregator, so events the test sends through the resolved instance reach
            // the controller resolved from the same container.
            builder.RegisterType<EventAggregator>().As<IEventAggregator>().SingleInstance();
            builder.RegisterInstance(content).As<IContentProvider>();
            builder.RegisterType<UiControlFactory>().As<IUiControlFactory>().SingleInstance();
            builder.RegisterInstance(features).As<IFeaturesChecker>();
            builder.RegisterInstance(unused).As<IDynamicAssetsService>().As<IAlbumSpecialItemBadgeFactory>().As<IBenefitIconsUiControlFactory>();
            // Resolving either of these throws, so any component that needs avatars or challenge
            // images fails the test.
            builder.Register<IUserAvatarProvider>(c => throw new InvalidOperationException());
            builder.Register<IChallengesImageManager>(c => throw new InvalidOperationException());
            builder.RegisterType<InfinityChallengeUiControlFactory>();
            builder.RegisterType<LornetraBoardGameUiControlFactory>();
            builder.RegisterType<OctopusTreasureUiControlFactory>();
            builder.RegisterType<SetInStoneUiControlFactory>();
            // The resolver is a single instance, so every resolve in a test sees the one whose
            // choice the features update.
            builder.RegisterType<BoardGameUiControlFactoryResolver>().SingleInstance();
            // The tests also make their own InfinityFeaturedConfig to read BoardTypesCollection,
            // the board order the games use.
            builder.RegisterType<InfinityFeaturedConfig>();
            builder.RegisterType<ComponentManager>().As<IComponentManager>();
            builder.RegisterType<InfinityChallengeFeatureController>();
            return builder.Build();
        }

        /// <summary>
        /// Follows the resolver from no factory, through the set in stone game, to the Lornetra
        /// game taking over, and fills the welcome popup's reward line on the way.
        /// </summary>
        [Fact]
        public async Task TheRunningBoardGamesWelcomePopupShowsItsRewardFromItsOwnScenes()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            // Clears the thread's synchronization context after the game is made, as in the other
            // tests.
            SynchronizationContext.SetSynchronizationContext(null);
            // A fresh temporary folder per test, holding only the scene folders it loads.
            var folder = Path.Combine(Path.GetTempPath(), "lobby-board-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(folder, "SetInStone", "WelcomePopup"));
            var scenes = new BoardScenes(game);
            using var storage = new FileStorage(folder);
            // The hierarchy is built over this storage, with BoardScenes supplying the scenes.
            using var content = new ContentProvider(new ContentHierarchy(new ContentHierarchyBuilder(scenes).Build(storage), null));
            var features = new Features();
            // The container holds this test's registrations alone and is disposed when the method
            // ends.
            using var container = Container(game, scenes, content, features);

            var resolver = container.Resolve<BoardGameUiControlFactoryResolver>();
            // No feature is on yet, so no factory is chosen.
            Assert.Null(resolver.InfinityUiControlFactory);

            // The server turns the set in stone game on: its factory makes the board games'
            // controls in its own scenes (its feature fills their names' placeholder).
            features.Enable(FeatureType.BoardGameSetInStone);
            // Enabling raises the features event, and the resolver now hands out the set in stone
            // factory.
            var factory = Assert.IsType<SetInStoneUiControlFactory>(resolver.InfinityUiControlFactory);
            var welcome = await factory.WelcomeBoardPopupAsync();
            // A fresh popup has nothing on its reward line.
            Assert.True(welcome.IsRewardLineEmpty);

            // The amount is passed as display text and shown unchanged.
            var coins = await factory.WelcomeBoardPopupCoinsRewardAsync("1,500,000");
            welcome.AttachBenefit(coins);

            Assert.False(welcome.IsRewardLineEmpty);
            Assert.Equal("1,500,000", coins.SceneObject.FindById<BitmapTextNode>("boardRewardAmount").TextLineRenderer.Text);
            // Attaching the coins puts rewardLine in its benefit state.
            Assert.True(((UiControl)welcome).SceneObject.FindById<ControlNode>("rewardLine").IsInState("benefit"));

            // The Lornetra game goes before the others once it is on too; an update that changes
            // nothing keeps the factory made.
            features.Enable(FeatureType.BoardGameLornetra);
            // Lornetra is chosen although set in stone is still on.
            var lornetra = Assert.IsType<LornetraBoardGameUiControlFactory>(resolver.InfinityUiControlFactory);
            features.Enable(FeatureType.BoardGameInfinity);
            Assert.Same(lornetra, resolver.InfinityUiControlFactory);
            // The popup is disposed before the folder goes; container, content, storage, game and
            // platform follow through their using declarations.
            welcome.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Loads the Infinity map for a game whose first location is done and whose second is being
        /// played, and checks each board button and the timer.
        /// </summary>
        [Fact]
        public async Task TheInfinityMapShowsTheLocationBeingPlayedWithItsBoardsProgress()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            SynchronizationContext.SetSynchronizationContext(null);
            var folder = Path.Combine(Path.GetTempPath(), "lobby-board-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(folder, "FourElementsInfinity", "Map"));
            var scenes = new BoardScenes(game);
            using var storage = new FileStorage(folder);
            using var content = new ContentProvider(new ContentHierarchy(new ContentHierarchyBuilder(scenes).Build(storage), null));
            var features = new Features();
            using var container = Container(game, scenes, content, features);
            var resolver = container.Resolve<BoardGameUiControlFactoryResolver>();
            features.Enable(FeatureType.BoardGameInfinity);
            // Only the Infinity feature is on, so the Infinity factory is chosen.
            var factory = Assert.IsType<InfinityChallengeUiControlFactory>(resolver.InfinityUiControlFactory);

            // The server's games: the first location done, the second played on its second board.
            var boards = new InfinityFeaturedConfig().BoardTypesCollection;
            // Both locations list every board in BoardTypesCollection order; ids 17 and 18 only
            // have to match the progress below.
            var challenge = new InfinityChallengeGame(new InfinityChallengeGames
            {
                Id = 1,
                Type = "four_elements_infinity",
                Locations = new List<LocationInfo>
                {
                    new LocationInfo { Id = 17, Boards = boards.Select(b => new BoardInfo { Id = (int)b }).ToList() },
                    new LocationInfo { Id = 18, Boards = boards.Select(b => new BoardInfo { Id = (int)b }).ToList() }
                }
            });
            // Location 18 reports boards[0] completed and boards[1] in progress on a mission; the
            // other boards send no progress.
            challenge.UpdateProgressInfo(new InfinityChallengeGamesProgressResponse
            {
                Locations = new List<LocationProgressInfoResponse>
                {
                    new LocationProgressInfoResponse { Id = 17, Status = "COMPLETED", Boards = new List<BoardProgressInfoResponse>() },
                    new LocationProgressInfoResponse
                    {
                        Id = 18,
                        Status = "IN_PROGRESS",
                        Boards = new List<BoardProgressInfoResponse>
                        {
                            new BoardProgressInfoResponse { Id = (int)boards[0], Status = "COMPLETED", RewardInfo = new BoardRewardInfoResponse() },
                            new BoardProgressInfoResponse { Id = (int)boards[1], Status = "IN_PROGRESS", Option = "MISSION", RewardInfo = new BoardRewardInfoResponse() }
                        }
                    }
                }
            });

            var map = await factory.InfinityChallengeMapScreenAsync();
            await map.InitializeAsync(DateTime.UtcNow.AddHours(5), challenge.Locations);

            // With no board given the map returns the button of the board being played: boards[1],
            // so boardButton_1, in the up state.
            var played = map.GetBoardButton();
            Assert.Equal("boardButton_1", played.Id);
            Assert.True(played.IsInState("up"));
            Assert.True(map.GetBoardButton(boards[0]).IsInState("completed"));
            // boards[2] has no progress entry and is disabled.
            Assert.True(map.GetBoardButton(boards[2]).IsInState("dis"));
            // A little under five hours remain when the text is set, so it reads 0 then 04 then 59
            // before the seconds, which are left unchecked since they depend on timing.
            Assert.StartsWith("0:04:59:", ((UiControl)map).SceneObject.FindById<BitmapTextNode>("timerTxt").TextRenderer.Text);
            ((UiControl)map).Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Drives InfinityChallengeFeatureController through the event the indicators send: it
        /// opens the map and the board being played only while the feature is on, and its buttons
        /// move between them and close both.
        /// </summary>
        [Fact]
        public void TheIndicatorsEventOpensTheMapAndTheBoardBeingPlayedUntilTheFeatureCloses()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            SynchronizationContext.SetSynchronizationContext(null);
            var folder = Path.Combine(Path.GetTempPath(), "lobby-board-" + Guid.NewGuid());
            foreach (var scenesFolder in new[] { "FourElementsInfinity/Map", "FourElementsInfinity/Boards", "FourElementsInfinity/BoardCommon", "InfinityCommon/BoardCommon" })
            {
                Directory.CreateDirectory(Path.Combine(folder, scenesFolder));
            }
            var scenes = new BoardScenes(game);
            using var storage = new FileStorage(folder);
            using var content = new ContentProvider(new ContentHierarchy(new ContentHierarchyBuilder(scenes).Build(storage), null));
            var features = new Features();
            using var container = Container(game, scenes, content, features);
            var controller = container.Resolve<InfinityChallengeFeatureController>();
            // The same single aggregator the controller listens on.
            var events = container.Resolve<IEventAggregator>();

            // No board game on: the indicator's ask opens nothing.
            events.SendMessage(new OpenInfinityChallengeFeatureEvent { OpenActiveBoard = true });
            Assert.Null(controller.Map);

            // The four elements' game, its second location played on the air realm (board 3).
            features.Enable(FeatureType.BoardGameInfinity);
            var boards = new InfinityFeaturedConfig().BoardTypesCollection;
            // Each board has 16 segments, which brings in the 16-wedge wheel, and an hour remains.
            controller.Game = new InfinityChallengeGame(new InfinityChallengeGames
            {
                Id = 1,
                RemainingTime = 3600,
                Locations = new List<LocationInfo> { new LocationInfo { Id = 18, Boards = boards.Select(b => new BoardInfo { Id = (int)b, SegmentCount = 16 }).ToList() } }
            });
            // Progress by index: 0 to 2 completed, 3 in progress, the rest locked, so boards[3] is
            // the board being played.
            controller.Game.UpdateProgressInfo(new InfinityChallengeGamesProgressResponse
            {
                Locations = new List<LocationProgressInfoResponse>
                {
                    new LocationProgressInfoResponse
                    {
                        Id = 18,
                        Status = "IN_PROGRESS",
                        Boards = boards.Select((b, i) => new BoardProgressInfoResponse { Id = (int)b, Status = i < 3 ? "COMPLETED" : i == 3 ? "IN_PROGRESS" : "LOCKED", RewardInfo = new BoardRewardInfoResponse() }).ToList()
                    }
                }
            });

            // The same event now opens the map and, since OpenActiveBoard is set, the panel for
            // boards[3], both added to the game's children.
            events.SendMessage(new OpenInfinityChallengeFeatureEvent { OpenActiveBoard = true });
            var map = (UiControl)controller.Map;
            var panel = (UiControl)controller.BoardPanel;
            Assert.Contains(map, game.Children);
            Assert.Contains(panel, game.Children);
            // The board holder gets exactly one control, the board-3 one, and the wheel holder one
            // 16-wedge wheel.
            Assert.IsType<InfinityGameBoard3UiControl>(Assert.Single(panel.SceneObject.FindById<ControlNode>("boardHolder").Children));
            Assert.IsType<Wedge16WheelUiControl>(Assert.Single(panel.SceneObject.FindById<ContainerNode>("wheelHolder").Children));
            Assert.True(panel.SceneObject.FindById<ControlNode>("boardRewardTitle").IsInState("AirRealm"));
            // The map's sound is muted while the board panel is open over it.
            Assert.True(map.SceneObject.FindById<ControlNode>("bgSound").IsInState("mute"));

            // The panel's map button goes back to the map; the map's board opens it again.
            panel.SceneObject.FindById<ButtonNode>("mapButton").DoClick();
            // Going back to the map drops the panel and unmutes the map.
            Assert.Null(controller.BoardPanel);
            Assert.DoesNotContain(panel, game.Children);
            Assert.True(map.SceneObject.FindById<ControlNode>("bgSound").IsInState("play"));
            // GetBoardButton() gives the played board's button; clicking it opens a new panel.
            controller.Map.GetBoardButton().DoClick();
            panel = (UiControl)controller.BoardPanel;
            Assert.Contains(panel, game.Children);

            // The map's close button closes the feature, its board first.
            map.SceneObject.FindById<ButtonNode>("closeBtn").DoClick();
            // Both references are cleared and both controls have left the game's children.
            Assert.Null(controller.Map);
            Assert.Null(controller.BoardPanel);
            Assert.DoesNotContain(map, game.Children);
            Assert.DoesNotContain(panel, game.Children);
            controller.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Checks that the Lornetra board's progress bar fills with the damage dealt, animated over
        /// game frames, and that the character ends out after the last hit.
        /// </summary>
        [Fact]
        public async Task TheLornetraBoardDrainsItsBarAsTheCharacterIsHit()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            SynchronizationContext.SetSynchronizationContext(null);
            var folder = Path.Combine(Path.GetTempPath(), "lobby-board-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(folder, "LornetraBoardGame", "Boards"));
            Directory.CreateDirectory(Path.Combine(folder, "LornetraBoardGame", "Lornetra"));
            var scenes = new BoardScenes(game);
            using var storage = new FileStorage(folder);
            using var content = new ContentProvider(new ContentHierarchy(new ContentHierarchyBuilder(scenes).Build(storage), null));
            var features = new Features();
            using var container = Container(game, scenes, content, features);
            var resolver = container.Resolve<BoardGameUiControlFactoryResolver>();
            features.Enable(FeatureType.BoardGameLornetra);
            var factory = Assert.IsType<LornetraBoardGameUiControlFactory>(resolver.InfinityUiControlFactory);

            // The second board's scene: its number fills the name after the game's feature.
            var board = Assert.IsType<LornetraBoardUiControl>(await factory.InfinityChallengeBoardScreenAsync(InfinityChallengeBoardType.LornetraSecondBoard));
            // The character comes from its own scene and is attached to the board, whose hits then
            // change its state.
            var character = await factory.MainCharacterAsync();
            board.AttachLornetraCharacter(character);
            var bar = board.SceneObject.FindById<ProgressBarNode>("missionProgress");
            var standing = character.SceneObject.FindById<ControlNode>("character");

            // Full health, 10 of 10: no damage, so the bar is at 0 and the character idle.
            await board.SetUserProgress(10, 10);
            Assert.Equal(0, bar.Numeric.Value);
            Assert.True(standing.IsInState("idle"));

            // A hit drains the bar on the game's frames from the damage dealt to the new damage.
            uint frame = 0;
            // The returned task completes only after its animation, which runs on the game's
            // frames.
            var hit = board.SetUserProgress(6, 10);
            // Each pulse advances one 16 ms frame; at most 200 frames, about 3.2 s of game time,
            // stopping as soon as the hit is done.
            for (int i = 0; i < 200 && !hit.IsCompleted; i++)
            {
                game.FramePulse.Pulsate(++frame, 16f);
            }
            await hit;
            // 6 of 10 left: the bar ends at 10 - 6 = 4 damage, compared to three decimal places,
            // and LornetraHealth reports 6.
            Assert.Equal(4, bar.Numeric.Value, 3);
            Assert.Equal(6, board.LornetraHealth);
            Assert.True(standing.IsInState("idle"));

            // The last hit: she flies out and is gone.
            var last = board.SetUserProgress(0, 10);
            // The same bounded pulse loop as for the first hit.
            for (int i = 0; i < 200 && !last.IsCompleted; i++)
            {
                game.FramePulse.Pulsate(++frame, 16f);
            }
            await last;
            // 0 of 10 left: the bar reaches the full 10 and the character ends in out.
            Assert.Equal(10, bar.Numeric.Value, 3);
            Assert.True(standing.IsInState("out"));
            board.Dispose();
            Directory.Delete(folder, true);
        }
    }
}
