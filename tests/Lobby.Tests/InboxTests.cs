/*
 * Tests the inbox tab of the user center against a scene built by hand. The tab is constructed
 * over a node tree, given one accept-all entry and one plain entry, then asked to mark an entry
 * accepted and to count the accept-all entry down. Small local classes stand in for the entity,
 * handling strategy, cell mapping and avatar provider, each doing the least the tab needs. The
 * shown list is read back from the inbox list place, so the test checks both the tab's own item
 * list and the rows of the table it put there.
 */
using System;
using System.Linq;
using System.Threading;
using Evtero;
using Evtero.MVC;
using Evtero.Platform.Null;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Slots.Common.Entities.Inbox;
using Slots.Common.Images;
using Slots.Common.Models;
using Slots.Common.Scene;
using Xunit;
using ZALVETIA.Common.Model;
using ZALVETIA.Common.UI.Model.Inbox;
using ZALVETIA.Common.UI.UserInterface.UserCenter.Inbox;
using ZALVETIA.Common.UserInterface.UserCenter.Inbox;
using static Lobby.Tests.BlankScene;

namespace Lobby.Tests
{
    public class InboxTests
    {
        /// <summary>
        /// A bare inbox entry whose State the tab can write, so the test can read back the state
        /// set on acceptance.
        /// </summary>
        private class Gift : IInboxEntity
        {
            public long InboxId { get; set; }
            public InboxItemState State { get; set; }
        }

        /// <summary>
        /// Has no members; the tab only needs some strategy object for each entry.
        /// </summary>
        private class Strategy : IInboxItemHandlingStrategy
        {
        }

        private class Strategies : IListItemHandlingStrategiesFactory
        {
            /// <summary>
            /// Hands out a new strategy for every entity, whatever its type.
            /// </summary>
            public IInboxItemHandlingStrategy Create(IInboxEntity entity) => new Strategy();
        }

        private class Cells : IInboxUiControlsMapping
        {
            private readonly Game _game;
            public Cells(Game game) => _game = game;
            /// <summary>
            /// Maps every entity type to the same scroll item control, so both rows use one kind of
            /// cell.
            /// </summary>
            public Type GetUiControlType(Type entityType) => typeof(ScrollItemUiControl);
            /// <summary>
            /// Each cell gets a fresh container of its own in the test's game.
            /// </summary>
            public IScrollItem CreateUiControl(Type uiControlType) => new ScrollItemUiControl(new ContainerNode(_game));
        }

        private class Avatars : IUserAvatarProvider
        {
            public event Action OnRemotePackageDownloaded;
            /// <summary>
            /// Raises the download event at once and adds nothing to the holder, so no avatar is
            /// fetched.
            /// </summary>
            public void AddBigAvatar(ContainerNode holder, string avatarId, string userSnId, CancellationToken token) => OnRemotePackageDownloaded?.Invoke();
            public void Dispose() { }
        }

        [Fact]
        public void InboxTabListsItsItemsAndTheLastAcceptedInviteClearsTheAcceptAllRow()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new DefaultGame(platform, 1);
            SynchronizationContext.SetSynchronizationContext(null);

            var inboxPlace = Node(new ContainerNode(game), "InboxListPlaceItem");
            // Gives the list place a 400 by 600 area for the table to lay out in.
            inboxPlace.BoundingRect = new Rectangle(0, 0, 400, 600);
            ButtonNode Button(string id, params AbstractNode[] children) => Node(new ButtonNode(game), id, children);
            BitmapTextNode Text(string id) => Node(new BitmapTextNode(game, null), id);
            // The tree has inbox, gifts and invite panes, but only the inbox list is exercised.
            var scene = Node(new ContainerNode(game), "root",
                Node(new ControlNode(game), "TabsContentContainer",
                    Node(new ControlNode(game), "InboxTabContent", Button("GoToGiftsBtn1"), inboxPlace),
                    Node(new ControlNode(game), "GiftsTabContent", Button("GoToInviteBtn"), Text("CountDownTimer"),
                        Node(new ContainerNode(game), "GiftsListPlaceItem"), Node(new CheckBoxNode(game), "SelectAllFriendsCheckbox"),
                        Node(new TtfTextEditNode(game, null, 0), "SearchEditTxt"), Text("SearchTextHint1"),
                        Button("SendCoinsBtn", Node(new ControlNode(game), "GiftsValueContainer", Text("ManyGiftsValueText")))),
                    Node(new ControlNode(game), "InviteTabContent", Button("GoToGiftsBtn2"), Node(new ContainerNode(game), "InviteListPlaceItem"),
                        Node(new CheckBoxNode(game), "SelectAllInvitesCheckbox"), Button("InviteBtn"),
                        Node(new TtfTextEditNode(game, null, 0), "SearchEditTxt2"), Text("SearchTextHint2"),
                        Node(new CheckBoxNode(game), "FriendsCheckBox", Node(new ControlNode(game), "FriendsDropdownState"),
                            Button("FacebookBtn"), Button("TelrarenBtn"), Button("AllFriendsBtn"), Node(new ControlNode(game), "SelectedFriendsType"))),
                    Button("FbConnectBtn")),
                Node(new WidgetNode(game), "MarketingArea", Node(new ContainerNode(game), "McaHolder")));

            var tab = new InboxTabContentUiControl(scene, new Strategies(), new LoadImageHelper(new WebImageLoader(game)), new Avatars(), new EventAggregator());
            ((IInboxTabContentPane)tab).Initialize();

            // The accept-all entry starts at a count of one, so the single decrease below is
            // enough to take it out.
            var acceptAll = new AcceptAllEntity { InboxId = 1, Value = 1 };
            var gift = new Gift { InboxId = 2 };
            tab.SetupInboxItemsList(new IInboxEntity[] { acceptAll, gift }.ToList(), new Cells(game));

            // Expects exactly one table in the list place, with one row for each entity handed in.
            var list = inboxPlace.Children.OfType<TableNode>().Single();
            Assert.Equal(2, list.DataModel.RowsCount);
            Assert.Equal(new IInboxEntity[] { acceptAll, gift }, tab.InboxItemsList);

            // The first set holds the ids to show as accepted; id 2 is the gift, whose state
            // should become Accepted.
            tab.SetAcceptedPendingView(new() { 2 }, new());
            Assert.Equal(InboxItemState.Accepted, gift.State);

            // With the count at one, this decrease should drop the accept-all entry from both the
            // tab's list and the table, leaving only the gift.
            tab.DecreaseAcceptAllEntityCounter();
            Assert.Equal(new IInboxEntity[] { gift }, tab.InboxItemsList);
            Assert.Equal(1, list.DataModel.RowsCount);
        }
    }
}
