/*
 * Builds a blank scene tree with the node ids the album page's control looks up, then drives a
 * FourKingdomsUiControl through its first page, two sets, a page turn and a set click. Nodes the
 * page switches between states are made through N, which registers them by id and lets them enter
 * every state the page class defines. The page's events are observed through lists: PageRequested
 * is answered by showing the asked page, and SetClicked records the pair it reports.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evtero;
using Evtero.Ext;
using Evtero.Platform.Null;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Xunit;
using ZALVETIA.Common.UI.UserInterface.FourKingdoms;

namespace Lobby.Tests
{
    public class AlbumPageTests
    {
        [Fact]
        public void FourKingdomsAlbumPageShowsItsSetsAndTurnsToTheNextGroup()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new DefaultGame(platform, 1);
            // Clears the test thread's synchronization context once the game exists.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);

            // Every node of the blank scene takes each event that the page sends.
            string[] states = typeof(FourKingdomsUiControl.States).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(f => (string)f.GetValue(null)).ToArray();
            // Keyed by id, so ids repeated in all four slots keep only the last slot's node;
            // per-slot nodes are therefore read through their slot with FindById.
            var nodes = new Dictionary<string, ControlNode>();
            // Records the result of BlankScene.WithStates under id and returns the node passed in,
            // so it can be nested or cast.
            T N<T>(T node, string id, params AbstractNode[] children) where T : ControlNode
            {
                nodes[id] = BlankScene.WithStates(BlankScene.Node(node, id, children), states);
                return node;
            }
            AbstractNode Slot(int i)
            {
                var children = new List<AbstractNode>
                {
                    BlankScene.Node(new BitmapTextNode(game, null), "itemsCounter"),
                    N(new ButtonNode(game), "groupBtn"),
                    N(new ControlNode(game), "counterStatesContainer", BlankScene.Node(new BitmapTextNode(game, null), "counterNewItemsTxt")),
                    N(new ControlNode(game), "completeStatesContainer"),
                    N(new ControlNode(game), "lockIndicator"),
                };
                // Slots 1 to 3 get a godName text; slot 4 has none.
                if (i < 4)
                {
                    children.Add(BlankScene.Node(new MultilineBitmapTextNode(game, null), "godName"));
                }
                return N(new ControlNode(game), "slot" + i + "current", children.ToArray());
            }
            // Range(1, 4) makes the ids slot1current to slot4current; ShowSet later addresses them
            // from index 0.
            var slots = Enumerable.Range(1, 4).Select(Slot).ToArray();
            var path = N(new ButtonNode(game), "pathButton",
                N(new ControlNode(game), "indication", BlankScene.Node(new BitmapTextNode(game, null), "indicationTxt")),
                BlankScene.Node(new ContainerNode(game), "tooltipHolder"));
            var content = N(new ControlNode(game), "contentStates",
                N(new ControlNode(game), "currentBg"), N(new ControlNode(game), "changingBg"),
                N(new ControlNode(game), "godStates", slots.Append(path).ToArray()),
                N(new ButtonNode(game), "arrow_right"), N(new ButtonNode(game), "arrow_left"),
                N(new ControlNode(game), "navDots", Enumerable.Range(1, 4).SelectMany(i => new AbstractNode[]
                    { N(new ButtonNode(game), "dot" + i), N(new ControlNode(game), "lock" + i) }).ToArray()),
                N(new ControlNode(game), "statueStates", Enumerable.Range(1, 4).Select(i => (AbstractNode)N(new ControlNode(game), "setsGroup" + i)).ToArray()),
                N(new ButtonNode(game), "infoBtn", BlankScene.Node(new ContainerNode(game), "tooltipHolder")),
                N(new ControlNode(game), "closedPage"), N(new ControlNode(game), "starConverterHolder"));
            // The page content lives under scaleNode, with swipeArea beside it.
            var scene = BlankScene.Node(new ContainerNode(game), "root",
                BlankScene.Node(new BoundsLayoutElementNode(game), "scaleNode", content),
                BlankScene.Node(new WidgetNode(game), "swipeArea"));

            var page = new FourKingdomsUiControl(scene);
            page.Initialize();
            var opened = new List<int>();
            var clickedSets = new List<(int, int)>();
            // The handler records the requested id and shows that page, as the page's host would.
            page.PageRequested += id => { opened.Add(id); page.ShowPage(id, false); };
            page.SetClicked += (slot, group) => clickedSets.Add((slot, group));

            page.ShowFirstPage(1, true);
            // Index 0 fills slot1: 5 of 5 gives 5/5, the collected state, the complete mark shown
            // and the counter hidden; index 1 with 2 of 5 gives 2/5 and the opposite states.
            page.ShowSet(0, "first", 5, 5, 0);
            page.ShowSet(1, "second", 2, 5, 1);

            var slot1 = (ControlNode)slots[0];
            var slot2 = (ControlNode)slots[1];
            // On page 1 the dots show page1, the left arrow is disabled and the background is
            // setBg1.
            Assert.True(nodes["navDots"].IsInState("page1"));
            Assert.True(nodes["arrow_left"].IsInState("dis"));
            Assert.True(nodes["arrow_right"].IsInState("up"));
            Assert.True(nodes["currentBg"].IsInState("setBg1"));
            Assert.True(nodes["closedPage"].IsInState("hide"));
            Assert.Equal("first", slot1.FindById<MultilineBitmapTextNode>("godName").TextRenderer.Text);
            Assert.Equal("5/5", slot1.FindById<BitmapTextNode>("itemsCounter").TextRenderer.Text);
            Assert.Equal("2/5", slot2.FindById<BitmapTextNode>("itemsCounter").TextRenderer.Text);
            Assert.True(slot1.IsInState("collected"));
            Assert.True(slot2.IsInState("uncollected"));
            Assert.True(slot1.FindById<ControlNode>("completeStatesContainer").IsInState("show_complete"));
            Assert.True(slot2.FindById<ControlNode>("completeStatesContainer").IsInState("hide_complete"));
            Assert.True(slot1.FindById<ControlNode>("counterStatesContainer").IsInState("hide_counter"));
            Assert.True(slot2.FindById<ControlNode>("counterStatesContainer").IsInState("show_counter"));

            // The left arrow does nothing on the first page; the right one turns to the next group.
            ((ButtonNode)nodes["arrow_left"]).DoClick();
            ((ButtonNode)nodes["arrow_right"]).DoClick();
            // One request, for page 2: the left click raised none.
            Assert.Equal(new[] { 2 }, opened);
            Assert.Equal(2, page.CurrentPage);
            // Turning from 1 to 2 puts the dots in the 1to2 state and enables the left arrow.
            Assert.True(nodes["navDots"].IsInState("1to2"));
            Assert.True(nodes["arrow_left"].IsInState("up"));
            Assert.True(nodes["contentStates"].IsInState("change"));

            slot2.FindById<ButtonNode>("groupBtn").DoClick();
            // On page 2 the second slot's button reports (2, 2): the slot is counted from 1,
            // though ShowSet took index 1 for it.
            Assert.Equal(new[] { (2, 2) }, clickedSets);
        }
    }
}
