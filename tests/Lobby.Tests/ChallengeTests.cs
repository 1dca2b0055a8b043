/*
 * Tests for the infinity challenge's location map, board progress, chase indicator, prize wheel
 * and e-mail mission popup. Each test builds a placeholder scene tree with BlankScene, hands it to
 * a UI control, feeds the control data, and then checks node states and texts. BlankScene.Node
 * names a node and nests its children. BlankScene.WithStates attaches a started state machine in
 * which each named state can reach every other. The wheel test drives the game's FramePulse by
 * hand with rising frame numbers. Every test that creates a game clears the synchronization
 * context the platform leaves on the thread.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Platform.Null;
using Evtero.Rules;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.API.Model.InfinityChallenge;
using Xunit;
using ZALVETIA.Common.Managers.Challenges.BoardGames;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.Challenges.AutumnChase;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Mission;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Missions;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Wheel.UiControl;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.InfinityGame.Map.Locations;

namespace Lobby.Tests
{
    /// <summary>
    /// Blank placeholder scenes: engine nodes with the ids a control looks up, each state machine
    /// moving to the state an event names.
    /// </summary>
    internal static class BlankScene
    {
        /// <summary>
        /// Sets the id, appends the children in the order given, and returns the same node, so
        /// calls can nest into a whole tree in one expression.
        /// </summary>
        public static T Node<T>(T node, string id, params AbstractNode[] children) where T : AbstractNode
        {
            node.Id = id;
            foreach (var child in children)
            {
                ((ContainerNode)(AbstractNode)node).AddChild(child);
            }
            return node;
        }

        /// <summary>
        /// Builds a root ExclusiveState with one child state per name and a RuleTransition for
        /// every ordered pair of states. Each transition's rule is a string ParameterRule on the id
        /// of the state `to`, so n names give n × n transitions (four names give 16). The machine
        /// is assigned to the node and started before returning, so a test can call IsInState as
        /// soon as the control under test has run.
        /// </summary>
        public static T WithStates<T>(T node, params string[] states) where T : ControlNode
        {
            var machine = new ExclusiveState();
            var all = states.Select(s => new ExclusiveState(machine) { Id = s }).ToList();
            foreach (var from in all)
            {
                // The inner loop also meets from == to, so each state gets a transition to itself
                // as well.
                foreach (var to in all)
                {
                    new RuleTransition(to, from) { Rule = new ParameterRule<string>(to.Id) };
                }
            }
            node.StateMachine = machine;
            machine.Start();
            return node;
        }
    }

    /// <summary>
    /// Each test creates and disposes its own platform and game through using declarations.
    /// </summary>
    public class ChallengeTests
    {
        /// <summary>
        /// A board's progress decides its button's state. The COMPLETED board ends in completed,
        /// and the IN_PROGRESS board with a MISSION option ends in up. Boards that get no progress
        /// entry end in dis.
        /// </summary>
        [Fact]
        public void InfinityMapShowsTheBoardsProgressFromTheServersDtos()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new DefaultGame(platform, 1);
            // The platform leaves a synchronization context on the thread. Clearing it keeps
            // awaited continuations from being posted to a loop that this test never runs.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);

            var config = new InfinityFeaturedConfig();
            // Six buttons, one per board slot, each carrying the four states the assertions read.
            // Each button is placed under its own loc_i node inside main_scene.
            var buttons = Enumerable.Range(0, 6)
                .Select(i => BlankScene.WithStates(BlankScene.Node(new ButtonNode(game), "boardButton_" + i), "init", "dis", "up", "completed"))
                .ToList();
            var scene = BlankScene.Node(new ContainerNode(game), "root",
                BlankScene.Node(new ControlNode(game), "main_scene",
                    Enumerable.Range(0, 6).Select(i => (AbstractNode)BlankScene.Node(new ControlNode(game), "loc_" + i, buttons[i])).ToArray()));
            var map = new LocationUiControl(scene, config);
            map.Initialize();

            // The location's boards take their ids from the config's board types, so the progress
            // ids below match the boards the map knows. The Type string is parsed into
            // FourElementsInfinity, as the next assertion checks.
            var gameDto = new InfinityChallengeGames
            {
                Id = 1,
                Type = "four_elements_infinity",
                Locations = new List<LocationInfo>
                {
                    new LocationInfo { Id = 18, Boards = config.BoardTypesCollection.Select(b => new BoardInfo { Id = (int)b }).ToList() }
                }
            };
            var challenge = new InfinityChallengeGame(gameDto);
            Assert.Equal(InfinityChallengeGameType.FourElementsInfinity, challenge.Type);

            // The progress names only the first two board types for location 18. The other four
            // boards get no entry, which is what leaves their buttons disabled.
            challenge.UpdateProgressInfo(new InfinityChallengeGamesProgressResponse
            {
                Locations = new List<LocationProgressInfoResponse>
                {
                    new LocationProgressInfoResponse
                    {
                        Id = 18,
                        Status = "IN_PROGRESS",
                        Boards = new List<BoardProgressInfoResponse>
                        {
                            new BoardProgressInfoResponse { Id = (int)config.BoardTypesCollection[0], Status = "COMPLETED", RewardInfo = new BoardRewardInfoResponse() },
                            new BoardProgressInfoResponse { Id = (int)config.BoardTypesCollection[1], Status = "IN_PROGRESS", Option = "MISSION", RewardInfo = new BoardRewardInfoResponse() }
                        }
                    }
                }
            });
            // Single also checks that the update left exactly one location. Its status comes from
            // the string IN_PROGRESS.
            var location = challenge.Locations.Single();
            Assert.Equal(InfinityChallengeStatus.InProgress, location.Status);

            // Applies the updated location to the buttons that Initialize already took from the
            // scene.
            map.InitializeData(location);

            Assert.True(buttons[0].IsInState("completed"));
            Assert.True(buttons[1].IsInState("up"));
            Assert.True(buttons[2].IsInState("dis"));
            Assert.True(buttons[5].IsInState("dis"));
        }

        /// <summary>
        /// Runs on the model alone, with no scene or game. A board progress that lacks RewardInfo
        /// still sets the board's status and leaves Reward null.
        /// </summary>
        [Fact]
        public void ABoardsProgressWithoutRewardInfoUpdatesTheBoardWithNoReward()
        {
            var location = new InfinityChallengeLocation(new LocationInfo { Id = 18, Boards = new List<BoardInfo> { new BoardInfo { Id = 1 } } });

            location.UpdateProgressInfo(new LocationProgressInfoResponse
            {
                Id = 18,
                Status = "IN_PROGRESS",
                Boards = new List<BoardProgressInfoResponse> { new BoardProgressInfoResponse { Id = 1, Status = "IN_PROGRESS" } }
            });

            var board = location.Boards.Single();
            Assert.Equal(InfinityChallengeStatus.InProgress, board.Progress.Status);
            Assert.Null(board.Reward);
        }

        /// <summary>
        /// With CompletedMissions 1 of 2, the bar reads 0.25, which matches the second mission's 2
        /// of 8. The first mission is full at 10 of 10. With CompletedMissions at 2 of 2, the state
        /// becomes completed and the bar reads 1.
        /// </summary>
        [Fact]
        public void ChaseIndicatorShowsTheCurrentMissionsProgressAndCompletion()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new DefaultGame(platform, 1);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);

            // References to the progress bar and the state node are kept so the test can read them
            // after each call.
            var progressBar = BlankScene.Node(new ProgressBarNode(game), "ProgressBadge", BlankScene.Node(new ContainerNode(game), "IndicatorBg"));
            var state = BlankScene.WithStates(BlankScene.Node(new ControlNode(game), "state"), "active", "completed");
            var scene = BlankScene.Node(new ContainerNode(game), "root",
                BlankScene.Node(new WidgetNode(game), "indicatorStates",
                    BlankScene.Node(new ContainerNode(game), "Badges",
                        BlankScene.Node(new ControlNode(game), "IndicatorMc",
                            BlankScene.Node(new WidgetNode(game), "Indicator", progressBar, state)),
                        BlankScene.Node(new ControlNode(game), "chestIndicator"),
                        BlankScene.Node(new ButtonNode(game), "IndicatorButton"))));
            // The parameterless Initialize comes first. Initialize(challenge) then feeds the data.
            // Calling it again after CompletedMissions changes updates the same nodes.
            var indicator = new AutumnChaseIndicatorScreen(scene);
            indicator.Initialize();

            var first = new ChallengeMission { Value = 10 };
            first.UpdateProgress(10);
            var second = new ChallengeMission { Value = 8 };
            second.UpdateProgress(2);
            var challenge = new ChallengeInfo { MissionsToComplete = 2, CompletedMissions = 1, Mission = { first, second } };
            indicator.Initialize(challenge);

            Assert.True(state.IsInState("active"));
            Assert.Equal(0.25f, progressBar.Numeric.Value, 3);

            challenge.CompletedMissions = 2;
            indicator.Initialize(challenge);

            Assert.True(state.IsInState("completed"));
            Assert.Equal(1f, progressBar.Numeric.Value, 3);
        }

        /// <summary>
        /// A spin reports the segment under the pointer through WheelSegmentChanged. StopWheel(5,
        /// false) brings the wheel to rest on segment 5 and raises WheelRotationStopped once.
        /// </summary>
        [Fact]
        public void TheInfinityWheelSpinsAndStopsWithTheSegmentItIsToldUnderThePointer()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new DefaultGame(platform, 1);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);

            // Wedge i rests at (i - 1) * 22.5 degrees.
            var wedges = Enumerable.Range(1, 16).Select(i =>
            {
                var wedge = BlankScene.Node(new ControlNode(game), "wedge_" + i);
                wedge.TransformModel.Angle = (i - 1) * 22.5f;
                return (AbstractNode)wedge;
            }).ToArray();
            // The angle the final assertion reads is the root scene's, not the wheel node's.
            // wheelSound only needs its init and play states.
            var scene = BlankScene.Node(new ContainerNode(game), "root",
                BlankScene.Node(new ControlNode(game), "wheel", wedges),
                BlankScene.WithStates(BlankScene.Node(new ControlNode(game), "wheelSound"), "init", "play"));
            var wheel = new Wedge16WheelUiControl(scene);
            wheel.Initialize();
            var segments = new List<int>();
            // Every reported segment is appended in order, so Last() is the segment told most
            // recently.
            wheel.WheelSegmentChanged += segments.Add;
            int stops = 0;
            wheel.WheelRotationStopped += () => stops++;

            uint frame = 0;
            wheel.SpinWheel();
            // Sixty pulses of 16, each with the next frame number. The wheel must still be turning
            // after them, yet must already have reported at least one segment.
            for (int i = 0; i < 60; i++)
            {
                game.FramePulse.Pulsate(++frame, 16f);
            }
            Assert.Equal(0, stops);
            Assert.NotEmpty(segments);

            wheel.StopWheel(5, false);
            // Up to 3000 more pulses, leaving as soon as the stop event fires. A wheel that never
            // stops ends the loop and then fails on the count instead of hanging.
            for (int i = 0; i < 3000 && stops == 0; i++)
            {
                game.FramePulse.Pulsate(++frame, 16f);
            }

            Assert.Equal(1, stops);
            // Wedge 5 (at 90) under the pointer: the wheel stands at 270, and the last segment told is 5.
            Assert.Equal(270f, ((scene.TransformModel.Angle % 360f) + 360f) % 360f, 1);
            Assert.Equal(5, segments.Last());
            // Every segment reported during the spin lies within the 16 wedges.
            Assert.All(segments, s => Assert.InRange(s, 1, 16));
        }

        /// <summary>
        /// For this mission the popup switches its content to the email state and starts with
        /// submit disabled and use skip card disabled. Save passes an empty address, and the start
        /// button closes the popup with StartMission.
        /// </summary>
        [Fact]
        public void TheFillEmailMissionShowsItsMissionAndSavesNoHintAsTheAddress()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new DefaultGame(platform, 1);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);

            var submit = BlankScene.WithStates(BlankScene.Node(new ButtonNode(game), "submitBtn"), "up", "dis");
            var start = BlankScene.Node(new ButtonNode(game), "startBtn");
            var useSkipCard = BlankScene.Node(new ButtonNode(game), "useSkipCardBtn");
            var email = BlankScene.Node(new BitmapTextEditNode(game, null, 0), "emailTextfield");
            // The content node carries the four panel states, and the card around it carries
            // three. The popup's texts, buttons and e-mail field all sit inside content.
            var content = BlankScene.WithStates(BlankScene.Node(new ControlNode(game), "content",
                BlankScene.Node(new BitmapTextNode(game, null), "missionNameTxt"),
                BlankScene.Node(new BitmapTextNode(game, null), "progressTxt"),
                BlankScene.Node(new BitmapTextNode(game, null), "skipCardsCountTxt"),
                BlankScene.Node(new BitmapTextNode(game, null), "skipCardsPriceTxt"),
                BlankScene.WithStates(BlankScene.Node(new ControlNode(game), "tooltip"), "show", "hide"),
                start, useSkipCard, BlankScene.Node(new ButtonNode(game), "buySkipCardBtn"), submit, email,
                BlankScene.WithStates(BlankScene.Node(new WidgetNode(game), "emailAddress"), "text"),
                BlankScene.WithStates(BlankScene.Node(new ControlNode(game), "errorMsg"), "show", "hide")),
                "content", "skip", "buySkip", "email");
            var scene = BlankScene.Node(new ContainerNode(game), "root",
                BlankScene.WithStates(BlankScene.Node(new ControlNode(game), "card", content), "regular", "mega", "crumble"));
            var popup = new FillEmailMissionPopup(scene, null);
            popup.Initialize();
            var saved = new List<string>();
            // Collects every address the save button reports, in order.
            popup.SaveButtonClicked += saved.Add;
            InfinityChallengeMissionPopupCloseResult closed = null;
            popup.OnClosed += r => closed = r;
            popup.Open();

            // Value 1 and Progress 0 produce the "0/1" progress text checked below.
            popup.InitializeData(new Slots.Common.API.Model.InfinityChallenge.MissionInfo { Name = "Fill your e-mail", Value = 1, Progress = 0 }, 0);

            Assert.Equal("Fill your e-mail", content.FindById<BitmapTextNode>("missionNameTxt").TextRenderer.Text);
            Assert.Equal("0/1", content.FindById<BitmapTextNode>("progressTxt").TextRenderer.Text);
            Assert.True(useSkipCard.Disabled);
            Assert.True(content.IsInState("email"));
            Assert.True(submit.IsInState("dis"));

            // Text typed while the field still shows its hint: the save button comes up, but the
            // address saved is empty, never the hint's text.
            email.TextLineRenderer.Text = "player@example.com";
            Assert.True(submit.IsInState("up"));
            submit.DoClick();
            Assert.Equal(new[] { string.Empty }, saved);

            // Start closes the popup and passes StartMission to OnClosed.
            start.DoClick();
            Assert.Equal(InfinityChallengeMissionPopupCloseAction.StartMission, closed.Action);
        }
    }
}
