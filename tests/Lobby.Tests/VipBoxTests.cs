/*
 * Runs the VIP box chat screen end to end. VipBoxScenes gives a blank scene for each scene path
 * the screen loads, served through a content hierarchy over a temporary folder. An Autofac
 * container supplies the game, the content, the control factory and the image loader. The screen
 * is created through the factory and shown modally over a PluginScreen with scale, fade and canvas
 * processors. It is then driven through manager details, messages, the send button, an undelivered
 * update and back. The photo URL points at a local server that always answers 404, so the test
 * checks the image load only through that server's request log.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using ContentSystem;
using Evtero;
using Evtero.Ext.Scene;
using Evtero.Layouts.Segments;
using Evtero.Platform.Null;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Evtero.Storage;
using Evtero.Threading;
using Evtero.Utils;
using Http.Tests;
using Slots.Common;
using Slots.Common.Models;
using Slots.Common.Scene.Components;
using Slots.Common.Screen;
using Xunit;
using ZALVETIA.Common.Model.Utils;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UI.UserInterface.VipBox;
using ZALVETIA.Common.UserInterface.Plugin;
using ZALVETIA.Common.UserInterface.ShowingProcessors;
using static Lobby.Tests.BlankScene;

namespace Lobby.Tests
{
    public class VipBoxTests
    {
        /// <summary>
        /// The VIP box chat's blank placeholder scenes: the screen and its message bubbles.
        /// </summary>
        private sealed class VipBoxScenes : GameIconTests.PackagedScenes
        {
            /// <summary>
            /// Kept here because the base class's game is not used by the helpers below.
            /// </summary>
            private readonly Game _game;

            public VipBoxScenes(Game game) : base(game)
            {
                _game = game;
            }

            /// <summary>
            /// A linear layout node built with the same two default strategies the user center
            /// tests use.
            /// </summary>
            private LinearLayoutGroupNode Layout(string id, params AbstractNode[] children) =>
                Node(new LinearLayoutGroupNode(_game, StrategyCollection.DefaultStrategyCollection[2], StrategyCollection.DefaultStrategyCollection[1]), id, children);

            /// <summary>
            /// A message bubble: a root container whose layout, named by blob, holds any extra sign
            /// nodes first, then the background and the text.
            /// </summary>
            private AbstractNode Bubble(string blob, params AbstractNode[] signs) =>
                Node(new ContainerNode(_game), "root", Layout(blob, signs.Concat(new AbstractNode[]
                {
                    Node(new SpriteLayoutElementNode(_game), "BlobBg"), Node(new MultilineBitmapTextNode(_game, null), "OutPutTxt")
                }).ToArray()));

            /// <summary>
            /// Returns null for any path this switch does not list.
            /// </summary>
            protected override AbstractNode Scene(string name)
            {
                switch (name)
                {
                    case "Chat/VIPBox/sceneVIPBoxChat.object":
                        // The text editor's view is attached with SetViewAsChild rather than
                        // passed as a child.
                        var input = Node(new TextBlockEditorNode(_game), "TypeInput", Node(new ControlNode(_game), "pipe"));
                        input.SetViewAsChild(Node(new MultilineBitmapTextNode(_game, null), "editText"));
                        // ChatArea has a fixed 400×600 rectangle for the chat table.
                        return Node(new ContainerNode(_game), "root",
                            new WidgetNode(_game) { Id = "ChatArea", BoundingRect = new Rectangle(0, 0, 400, 600) },
                            Node(new ControlNode(_game), "AccountPanel", Node(new MultilineBitmapTextNode(_game, null), "MessageStatus"),
                                Node(new BitmapTextNode(_game, null), "NameSupport"), Node(new ControlNode(_game), "PhotoPlaceHolder")),
                            Node(new ControlNode(_game), "TypePanel", Layout("container", Node(new SpriteLayoutElementNode(_game), "TypeInputBG"), input,
                                Layout("MaxCharactersPlaceholderBounds", Node(new BoundsLayoutElementNode(_game), "MaxCharPlaceholder")))),
                            WithStates(Node(new ButtonNode(_game), "SendBtn"), "disable", "up"),
                            Node(new ButtonNode(_game), "CloseBtn"),
                            Node(new ControlNode(_game), "ScrollBarVertical", Node(new ControlNode(_game), "ScrollBarContainer")),
                            Node(new NinePatchScrollBarNode(_game, new ProportionalStrategy(), Direction.Vertical, null), "ScrollBar"));
                    case "Chat/VIPBox/sceneVIPBoxChatBlobMaxCharactersExcided.object":
                        return Node(new ContainerNode(_game), "root", Node(new ControlNode(_game), "BlobMaxLimited"));
                    case "Chat/VIPBox/sceneVIPBoxChatBlobManagerItem.object":
                    // Manager and user messages share the same bubble layout.
                    case "Chat/VIPBox/sceneVIPBoxChatBlobUserItem.object":
                        return Bubble("Blob");
                    case "Chat/VIPBox/sceneVIPBoxChatBlobUserItemNotDelivered.object":
                        // The undelivered bubble adds ErrorSign ahead of the background and the
                        // text.
                        return Bubble("BlobUserND", Node(new SpriteLayoutElementNode(_game), "ErrorSign"));
                }
                return null;
            }
        }

        [Fact]
        public async Task TheVipBoxOpensThroughItsShowingProcessorsShowsTheManagerAndTheChatAndClosesOnBack()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            var gameLoop = (ThreadSyncContext)SynchronizationContext.Current;
            using var game = new SlotsGame(platform);
            SynchronizationContext.SetSynchronizationContext(null);
            Static.Game = game;
            // A unique temporary folder for each run, deleted at the end of the test.
            var folder = Path.Combine(Path.GetTempPath(), "lobby-vipbox-" + Guid.NewGuid());
            // The Chat/VIPBox subfolder matches the prefix of every scene path above.
            Directory.CreateDirectory(Path.Combine(folder, "Chat", "VIPBox"));
            var scenes = new VipBoxScenes(game);
            using var storage = new FileStorage(folder);
            using var content = new ContentProvider(new ContentHierarchy(new ContentHierarchyBuilder(scenes).Build(storage), null));
            // Answers every request with an empty 404 and closes the connection.
            using var photos = new TestServer(r => "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
            var builder = new ContainerBuilder();
            builder.RegisterInstance(game).As<SlotsGame>().As<Game>();
            builder.RegisterInstance(content).As<IContentProvider>();
            // One control factory and one image loader for the whole container.
            builder.RegisterType<UiControlFactory>().As<IUiControlFactory>().SingleInstance();
            builder.RegisterType<WebImageLoader>().SingleInstance();
            using var container = builder.Build();
            var lobby = new PluginScreen(new ComponentManager(game), game);
            game.RunOneFrame();

            // The chat screen as its opener would make it, through the program's control factory,
            // shown over the lobby as a modal screen with the popups' showing processors.
            var screen = container.Resolve<IUiControlFactory>().CreateAndInitialize<VipBoxScreen>();
            var shown = lobby.ShowModalScreenV3Async(screen, CancellationToken.None,
                NodeShowingProcessorsBuilder.Empty(game.FramePulse).WithScale().WithFade(0.8f).WithCanvas());
            // Showing wraps the screen in a fade node, and the screen becomes that node's child.
            var fade = Assert.IsType<FadeWidgetNode>(screen.Parent);
            Assert.True(screen.IsOpened);
            // The lobby is hidden while the modal screen is up.
            Assert.True(lobby.SceneObject.Hidden);
            // After 300 ms the fade has reached 0.8 and the scale 1.
            game.Update(new GameTime(2, TimeSpan.FromMilliseconds(300), TimeSpan.FromMilliseconds(300)));
            Assert.Equal(0.8f, fade.Fade, 3);
            Assert.Equal(1f, screen.TransformModel.Scale.X, 3);

            // The user's VIP manager and the chat's messages.
            screen.SetManager("Anna", photos.Url + "/managers/anna.png", "Online");
            Assert.Equal("Anna", screen.SceneObject.FindById<BitmapTextNode>("NameSupport").TextRenderer.Text);
            Assert.Equal("Online", screen.SceneObject.FindById<MultilineBitmapTextNode>("MessageStatus").TextRenderer.Text);
            await screen.AddChatMessageAsync("m1", "Welcome to the VIP club", VipBoxMessageType.Manager);
            await screen.AddChatMessageAsync("u1", "Thank you", VipBoxMessageType.User);
            // The same id "u1" again; the chat keeps one entry for it, so two messages remain.
            await screen.AddChatMessageAsync("u1", "Thank you", VipBoxMessageType.User);
            var chat = (DynamicTableListModel<VipBoxMessageBaseItemModel>)screen.SceneObject.FindById<WidgetNode>("ChatArea")
                .Children.OfType<TableNode>().Single().DataModel;
            Assert.Equal(new[] { typeof(VipBoxMessageManagerItemModel), typeof(VipBoxMessageUserItemModel) }, chat.Select(m => m.GetType()));
            // The photo is requested in the background, so the test waits at most about a second
            // for the server to log it.
            for (var i = 0; i < 100 && photos.Requests.IsEmpty; i++)
            {
                await Task.Delay(10);
            }
            Assert.Contains(photos.Requests, r => r.Path == "/managers/anna.png");

            // What the user types is sent by the send button, and a message the server did not take is marked.
            string sent = null;
            screen.SendMessageBtnClicked += text => sent = text;
            var typed = screen.SceneObject.FindById<TextBlockEditorNode>("TypeInput");
            // The surrounding spaces are trimmed, so the handler gets "A question" and the input
            // is cleared.
            typed.EditableText.Text = "  A question  ";
            screen.SceneObject.FindById<ButtonNode>("SendBtn").DoClick();
            Assert.Equal("A question", sent);
            Assert.Equal(string.Empty, typed.EditableText.Text);
            await screen.AddChatMessageAsync("local", sent, VipBoxMessageType.User);
            // Replaces the "local" message with id "u2". The true flag turns it into the
            // not-delivered model.
            screen.UpdateMessage("local", "u2", sent, true);
            Assert.IsType<VipBoxMessageUserNotDeliveredItemModel>(chat.Last());
            Assert.Equal("u2", chat.Last().Id);

            // The back button closes the screen and the lobby shows again.
            Assert.True(screen.OnNavigateBack());
            // Closing finishes through work posted to the game thread, which this loop pumps.
            for (var i = 0; i < 100 && !shown.IsCompleted; i++)
            {
                gameLoop.Process();
                await Task.Delay(10);
            }
            await shown;
            Assert.False(lobby.SceneObject.Hidden);
            // The fade wrapper is detached from the scene, so the screen's parent has no parent.
            Assert.Null(screen.Parent?.Parent);
            // Disposed by hand after the close, before the folder is removed.
            screen.Dispose();
            Directory.Delete(folder, true);
        }
    }
}
