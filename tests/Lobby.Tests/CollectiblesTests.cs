/*
 * Builds the collectibles screens over blank scenes and checks what they show for a set of
 * collected cards. Group makes one album-page group whose parts come back through out parameters,
 * so the test can read each label, indicator and counter directly. The page and the album map are
 * initialized over their scenes before any data arrives. SetGroupsInfo and the album's Initialize
 * then take the same sets, and the asserts read the states and texts they left. The screen is
 * checked on its own for its close event, music state and top-panel placement.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Ext;
using Evtero.Platform.Null;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Xunit;
using ZALVETIA.Common.Model.Collectibles.Models;
using ZALVETIA.Common.UserInterface.Collectibles;
using ZALVETIA.Common.UserInterface.Collectibles.AlbumPages;

namespace Lobby.Tests
{
    public class CollectiblesTests
    {
        /// <summary>
        /// Builds the node tree for group i, named "group" + i, from a button holding the label, a
        /// completion indicator with two states, and a counter with three states. The out
        /// parameters return those nodes so the test can assert on them without looking them up by
        /// id.
        /// </summary>
        private static ControlNode Group(Game game, int i, out ButtonNode button, out MultilineBitmapTextNode label,
            out ControlNode completed, out ControlNode counter, out BitmapTextNode counterText)
        {
            label = new MultilineBitmapTextNode(game, null) { Id = "GroupTxt" };
            button = BlankScene.Node(new ButtonNode(game), "groupPageButton", label);
            completed = BlankScene.WithStates(BlankScene.Node(new ControlNode(game), "completedIndicator"), "notCompleted", "completed");
            counterText = new BitmapTextNode(game, null) { Id = "NewCounterTxt" };
            counter = BlankScene.WithStates(BlankScene.Node(new ControlNode(game), "newCounterIndication", counterText),
                "hideCounter", "showCounter", "showCounterWithCompletion");
            return BlankScene.Node(new ControlNode(game), "group" + i, button, completed, counter);
        }

        [Fact]
        public void AlbumShowsItsSetsAndACompletedSetIsMarkedOnThePageAndTheMap()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new DefaultGame(platform, 1);
            // Runs after the game is built, so it clears any synchronization context left on this
            // thread, including one the game's construction may have set.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);

            var buttons = new ButtonNode[5];
            var labels = new MultilineBitmapTextNode[5];
            var completed = new ControlNode[5];
            var counters = new ControlNode[5];
            var counterTexts = new BitmapTextNode[5];
            // Makes five groups, group0 to group4. The lambda fills slot i of each array through
            // its out parameters, so index i in every array belongs to group i.
            var groups = Enumerable.Range(0, 5)
                .Select(i => (AbstractNode)Group(game, i, out buttons[i], out labels[i], out completed[i], out counters[i], out counterTexts[i]))
                .ToArray();
            var pageScene = BlankScene.Node(new ContainerNode(game), "root",
                BlankScene.WithStates(BlankScene.Node(new ControlNode(game), "itemsAnim", groups), "show", "hide", "hidden"));
            // The page is initialized over its scene before SetGroupsInfo is called further down.
            var page = new CollectiblesFirstAlbumPage(pageScene);
            page.Initialize();

            // Makes fifteen map parts, partsStatesContainer0 to partsStatesContainer14, each with
            // the states default, noCollected and collected.
            var parts = Enumerable.Range(0, 15)
                .Select(i => BlankScene.WithStates(BlankScene.Node(new ControlNode(game), "partsStatesContainer" + i), "default", "noCollected", "collected"))
                .ToList();
            var albumScene = BlankScene.Node(new ContainerNode(game), "root",
                BlankScene.Node(new ControlNode(game), "mapAnim", BlankScene.Node(new RenderStatesNode(game), "partsContainer", parts.ToArray())),
                BlankScene.Node(new ControlNode(game), "albumNavigationButtonsContainer",
                    BlankScene.Node(new ButtonNode(game), "albumNavigationButtonUp"), BlankScene.Node(new ButtonNode(game), "albumNavigationButtonDown")),
                BlankScene.Node(new ControlNode(game), "albumPageHolder"),
                BlankScene.Node(new WidgetNode(game), "swipeArea"));
            var album = new CollectiblesAlbumUiControl(albumScene);
            album.Initialize();

            // The album's screen holds the album page under the top panel; its close button only
            // tells the screen's owner.
            var sound = BlankScene.WithStates(BlankScene.Node(new ControlNode(game), "albumSound"), "sound_stop", "sound_play");
            var closeButton = BlankScene.Node(new ButtonNode(game), "CloseBtn");
            var screen = new CollectiblesScreen(BlankScene.Node(new ContainerNode(game), "root",
                BlankScene.Node(new ControlNode(game), "collectiblesPageHolder"), BlankScene.Node(new ControlNode(game), "topPanelHolder"), sound, closeButton));
            screen.Initialize();
            var topPanel = new ControlNode(game);
            // This second Initialize takes the top panel, and the assert further down shows the
            // panel ends up as a child of topPanelHolder.
            screen.Initialize(topPanel);
            screen.CollectiblesPageHolder.AddChild(album);
            // Puts the albumSound node into sound_play, which the assert after the close click
            // still sees.
            screen.PlayMusic();
            int closes = 0;
            screen.OnClose += () => closes++;
            closeButton.DoClick();
            Assert.Equal(1, closes);
            Assert.True(sound.IsInState("sound_play"));
            Assert.Same(topPanel.Parent, screen.SceneObject.FindById("topPanelHolder"));

            // Set 1 holds its five cards (the last one just arrived); set 2 two of five, one new.
            var sets = new List<CollectedGroupInfo>
            {
                new CollectedGroupInfo(1, true, null, 5) { IsJustCollected = true },
                new CollectedGroupInfo(2, false, null, 5),
            };
            // Cards 1 to 5 belong to group 1 and cards 6 and 7 to group 2. The seventh argument is
            // true only for card 5 and card 7.
            var cards = Enumerable.Range(1, 5).Select(c => new CollectedCardInfo(c, 1, "", "card" + c, 1, "", c == 5, 0, ""))
                .Concat(new[] { new CollectedCardInfo(6, 2, "", "card6", 2, "", false, 0, ""), new CollectedCardInfo(7, 2, "", "card7", 3, "", true, 0, "") })
                .ToList();
            var clicked = new List<int>();
            // Records the id each group click reports.
            page.GroupClicked += clicked.Add;

            page.SetGroupsInfo(sets, cards);
            // Uses the same sets as the page, so the map and the page agree on which set is
            // complete.
            album.Initialize(sets, albumArrowsWasShown: true);

            Assert.Equal("5/5", labels[0].TextRenderer.Text);
            Assert.Equal("2/5", labels[1].TextRenderer.Text);
            Assert.True(completed[0].IsInState("completed"));
            Assert.True(completed[1].IsInState("notCompleted"));
            // Set 1 is both complete and just collected, so its counter takes the state that
            // includes completion. Set 2 only has a new card, so it gets the plain showCounter
            // state.
            Assert.True(counters[0].IsInState("showCounterWithCompletion"));
            Assert.True(counters[1].IsInState("showCounter"));
            // The counter counts set 2's one flagged card, card 7.
            Assert.Equal("1", counterTexts[1].TextRenderer.Text);
            // Map part 0 stands for set 1, which is complete. Part 1 stands for set 2, which is
            // not.
            Assert.True(parts[0].IsInState("collected"));
            Assert.False(parts[1].IsInState("collected"));

            // Clicking the second group's button reports its set id, 2, not its index, 1.
            buttons[1].DoClick();
            Assert.Equal(new[] { 2 }, clicked);
        }
    }
}
