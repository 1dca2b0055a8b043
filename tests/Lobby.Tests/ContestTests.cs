using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Ext;
using Evtero.Platform.Null;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Slots.Common.API.Model.Contests;
using Slots.Common.Screen;
using Xunit;
using ZALVETIA.Common.UI.UserInterface.Contests.MachineLeftSideInteractivePanel;
using ZALVETIA.Common.UI.UserInterface.Contests.Panels;
using ZALVETIA.Common.UserInterface.Contests;
using ZALVETIA.Common.UserInterface.Contests.Data;
using ZALVETIA.Common.UserInterface.Contests.History;
using ZALVETIA.Common.UserInterface.GameIconFactory.SceneItems;
using static Lobby.Tests.BlankScene;

namespace Lobby.Tests
{
    public class ContestTests
    {
        /// <summary>
        /// The control factory and game-thread dispatcher that the lobby hands the panel: each
        /// control over a new blank scene, actions run at once.
        /// </summary>
        internal sealed class Host : IUiControlFactory, IDispatcher
        {
            /// <summary>
            /// Called once for each control created, so no two controls share a scene.
            /// </summary>
            private readonly Func<AbstractNode> _scene;
            /// <summary>
            /// The control created most recently. The tests read what the panel shows through it.
            /// </summary>
            public UiControl Last;

            public Host(Func<AbstractNode> scene) => _scene = scene;

            /// <summary>
            /// Ignores args and calls T's constructor that takes one scene. Every control type
            /// asked for must therefore have a constructor taking a single scene node.
            /// </summary>
            public T CreateAndInitialize<T>(params object[] args) where T : UiControl
            {
                var control = (T)Activator.CreateInstance(typeof(T), _scene());
                control.Initialize();
                Last = control;
                return control;
            }

            /// <summary>
            /// Returns an already-completed task, so a caller that awaits it continues at once.
            /// </summary>
            public Task<T> CreateAndInitializeAsync<T>(params object[] args) where T : UiControl => Task.FromResult(CreateAndInitialize<T>(args));

            public T TryCreateAndInitialize<T>(params object[] args) where T : UiControl => CreateAndInitialize<T>(args);

            /// <summary>
            /// Runs the action on the caller's thread before returning, with no thread hop.
            /// </summary>
            public Task ToGameThreadAsync(Action action)
            {
                action();
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// The local helpers give each node its id and its children. The whole tree sits under
        /// sceneRoot, which has four states: comingSoon, default, connectToFacebook and ended.
        /// </summary>
        private static AbstractNode ContestScene(Game game)
        {
            BitmapTextNode Text(string id) => Node(new BitmapTextNode(game, null), id);
            ControlNode Control(string id, params AbstractNode[] children) => Node(new ControlNode(game), id, children);
            ContainerNode Container(string id, params AbstractNode[] children) => Node(new ContainerNode(game), id, children);
            ButtonNode Button(string id) => Node(new ButtonNode(game), id);
            // The tooltip's id comes from the reward's name. For example, "chestStates" loses
            // "States" and becomes "chestTooltipStates", and "specialChestStates" becomes
            // "specialChestTooltipStates".
            ControlNode Reward(string name, string holder, string button, params AbstractNode[] tooltip) =>
                Control(name, Container(holder), Control(name.Replace("States", "") + "TooltipStates", tooltip), Button(button));

            return Container("root", WithStates(Control("sceneRoot",
                Text("PlayersCountText"), Button("OptionsBtn"), Node(new RenderStatesNode(game), "ProgressBar"), Container("ItemsPlace"),
                Text("TimeText"), Container("Counter", Text("CounterText")), Text("PrizePoolText"),
                Control("rewards",
                    Reward("chestStates", "contestChestHolder", "chestsBtn", Text("rank")),
                    Reward("specialChestStates", "contestSpecialChestHolder", "specialChestsBtn", Text("tooltipChestName"), Text("rank")),
                    Control("extraPicks", Container("extraPicksHolder"), Control("extraPicksTooltipStates", Text("rank")), Button("extraPicksBtn"))),
                Button("FbButton"), Text("Line0"), Text("Line1"), Text("Line2"), Text("Line3"), Text("Line4"),
                Button("PlayNewContestBtn"), Control("Preloader")), "comingSoon", "default", "connectToFacebook", "ended"));
        }

        /// <summary>
        /// Throws if the control's scene has no BitmapTextNode with that id.
        /// </summary>
        private static string TextOf(UiControl control, string id) => control.SceneObject.FindById<BitmapTextNode>(id).TextRenderer.Text;

        /// <summary>
        /// The leaderboard is wrapped in a Lazy, so the row list is built only when the panel first
        /// reads it.
        /// </summary>
        private static ContestInfo Contest(ContestInfoResponse dto, params ContestRankItemData[] rank) =>
            new ContestInfo(dto, false, new Lazy<List<ContestRankItemData>>(() => new List<ContestRankItemData>(rank)), null, null, null, null, null);

        /// <summary>
        /// The rank is passed in two argument positions. The picture factory returns null for any
        /// size.
        /// </summary>
        private static ContestRankItemData Row(string name, long points, long prize, int rank, bool isPlayer) =>
            new ContestRankItemData(name, points, prize, rank, size => null, isPlayer, false, 0, rank, name, null);

        [Fact]
        public void RunningContestShowsItsPlayersLeaderboardAndTimeLeftFromTheServersDto()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            SynchronizationContext.SetSynchronizationContext(null);
            var host = new Host(() => ContestScene(game));
            // Only the game and the host are given; the host serves both as the control factory
            // and as the dispatcher. Every other dependency is null.
            using var panel = new ContestPanel(null, null, null, null, game, host, null, null, null, null, null, host, null, null);
            var passed = 0;
            // Counts how many times the panel raises ThresholdPassed.
            panel.ThresholdPassed += () => passed++;

            panel.SwitchToState(ContestPanel.State.Running);
            // With Duration 3600 and TimeToFinish 900, the bar should be filled to (3600 − 900) /
            // 3600 = 0.75, and 900 seconds shows as 00:15:00.
            var dto = new ContestInfoResponse { PlayersCount = 1250, PrizePool = 100000, Duration = 3600, TimeToFinish = 900 };
            panel.Update(Contest(dto, Row("Ann", 900, 500, 1, false), Row("Bob", 700, 0, 2, true)));

            // The running panel created its control through the host, so this is the control now
            // on screen.
            var shown = host.Last;
            Assert.True(shown.SceneObject.FindById<ControlNode>("sceneRoot").IsInState("default"));
            // Counts and the prize pool are shown with thousands separators.
            Assert.Equal("1,250", TextOf(shown, "PlayersCountText"));
            Assert.Equal("100,000", TextOf(shown, "CounterText"));
            Assert.Equal("00:15:00", TextOf(shown, "TimeText"));
            Assert.Equal("1. Ann 900", TextOf(shown, "Line0"));
            Assert.Equal("2. Bob 700", TextOf(shown, "Line1"));
            // There are only two rows, so the third line and the ones after it stay empty.
            Assert.Equal(string.Empty, TextOf(shown, "Line2"));
            Assert.Equal(0.75f, shown.SceneObject.FindById("ProgressBar").TransformModel.Scale.X, 3);
            Assert.Equal(0, passed);

            // A frame with one minute of elapsed time brings the time left from 15 minutes down to
            // 14.
            panel.Update(new GameTime(1, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1)));
            Assert.Equal("00:14:00", TextOf(shown, "TimeText"));

            // In this update the player's row, Bob, moves from rank 2 to rank 1. That raises
            // ThresholdPassed once, which the first update did not.
            panel.Update(Contest(dto, Row("Bob", 1000, 500, 1, true), Row("Ann", 900, 0, 2, false)));
            Assert.Equal("1. Bob 1,000", TextOf(shown, "Line0"));
            Assert.Equal(1, passed);
        }

        /// <summary>
        /// A machine's lobby icon that is only its node.
        /// </summary>
        public class Icon : DispatchProxy
        {
            /// <summary>
            /// The node returned whenever the proxy's Node getter is called.
            /// </summary>
            public AbstractNode Node;

            /// <summary>
            /// Matches on the getter's compiled name, get_Node. Every other member returns null, so
            /// the row must use only the icon's Node.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.Name == "get_Node" ? Node : null;
        }

        [Fact]
        public void AWonContestsHistoryRowShowsTheDayTheContestEndedOn()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            SynchronizationContext.SetSynchronizationContext(null);
            BitmapTextNode Text(string id) => Node(new BitmapTextNode(game, null), id);
            // The row looks up these nodes by id, so all five must be present.
            using var row = new ContestHistoryUiControl(Node(new ContainerNode(game), "root",
                Node(new ControlNode(game), "ForIcon"), Text("CoinsText"), Text("TitlePlaceText"), Text("PlaceText"), Text("TimeText")));
            row.Initialize();
            // Creates an ILobbyIconUiControl proxy whose calls go to Icon.Invoke. The cast on the
            // next line reaches the proxy instance so its Node can be set.
            var icon = DispatchProxy.Create<ILobbyIconUiControl, Icon>();
            ((Icon)(object)icon).Node = new ControlNode(game);

            // Noon of 15 March 1972, after the first leap day since 1970, in the server's
            // milliseconds since 1970.
            var dto = new WinningHistoryItem { Amount = 500, Rank = 2, ContestEndTs = 69508800000 };
            // Supplies the icon lazily, so it is created only if the row asks for it.
            row.SetData(new ContestWinningHistoryItemData(dto, new Lazy<ILobbyIconUiControl>(() => icon)));

            // The arithmetic: 69,508,800,000 ms is 69,508,800 s, which is 804.5 days after 1
            // January 1970. Subtracting 730 days for 1970 and 1971 leaves 74.5 days into 1972.
            // January and a 29-day February take 60 of those, so the time falls at noon on 15
            // March. It is shown day first.
            Assert.Equal("15/03/1972", TextOf(row, "TimeText"));
            Assert.Equal("2", TextOf(row, "PlaceText"));
        }

        [Fact]
        public void MachinesLeftPanelAndItsSwitchButtonAreMadeOverTheirScenesByTheControlFactory()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            SynchronizationContext.SetSynchronizationContext(null);
            // Each control created for this test gets a bare container as its scene.
            var host = new Host(() => new ContainerNode(game));
            var factory = new LeftSideInteractivePanelUiControlFactory(host);

            // Checking that the result is host.Last shows the factory built the control through
            // the host.
            var panel = factory.GetLeftSidePanel().Result;
            Assert.Same(panel, host.Last);
            var button = factory.GetFeatureSwitchButton().Result;
            Assert.Same(button, host.Last);
        }
    }
}
