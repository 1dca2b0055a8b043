/*
 * Runs communicator commands against small scenes and checks the answers. Scenes are built on a
 * GameHost's game thread. Commands are serialized with SharpSerializer's binary format and either
 * posted over HTTP to a TestPluginServer or handed to a CommandProcessor directly. The tests check
 * node paths, hierarchy shape and -1 error answers, and call the game's GetObject and GetObjects
 * directly for selector scope. Each HTTP test makes its own host, free port and server, and stops
 * the server in a finally block so the listener is closed even when an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Communicator.Core;
using Communicator.Core.Commands;
using Communicator.Core.Responses;
using Communicator.Core.Selectors;
using Communicator.Core.Selectors.Predicates;
using Communicator.Listener;
using CommunicatorPlugin;
using Evtero;
using Evtero.Scene.V3;
using HttpListener;
using HttpServer.AutomationApi;
using Polenter.Serialization;
using Xunit;

namespace Automation.Tests
{
    public class CommunicatorTests
    {
        /// <summary>root(a, b(c)) under the game.</summary>
        private static void BuildScene(GameV3 game)
        {
            // Children are appended in order, so a is index 0 and b index 1 under root, and c is
            // index 0 under b. With root as the game's first child, c's path is 0,1,0, which the
            // tests below rely on.
            var root = new ContainerNode(game) { Id = "root" };
            var b = new ContainerNode(game) { Id = "b" };
            b.AddChild(new ContainerNode(game) { Id = "c" });
            root.AddChild(new ContainerNode(game) { Id = "a" });
            root.AddChild(b);
            game.AddChild(root);
        }

        /// <summary>
        /// Matches nodes by id. With StartFrom unset, the search runs over the whole game rather
        /// than one subtree.
        /// </summary>
        private static NodeSelector ById(string id) => new NodeSelectorByPredicate(new NodePredicateById { NodeId = id });

        private static async Task<object> PostCommand(int port, object command)
        {
            // One serializer both writes the command and reads the reply, so request and response
            // share the binary format.
            var serializer = new SharpSerializer(binarySerialization: true);
            var request = new MemoryStream();
            serializer.Serialize(command, request);

            // commandName is the command's runtime type name, for example GetObjectCommand for a
            // GetObjectCommand body.
            var response = await Net.Send(port, HttpMethod.Post, "/communicator/processCommand?commandName=" + command.GetType().Name, new ByteArrayContent(request.ToArray()));
            // Any status but 200 fails here, before the body is read, so callers only ever receive
            // deserialized answers.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);

            // The result is whatever response type the body holds; callers pin it down with
            // Assert.IsType.
            return serializer.Deserialize(new MemoryStream(await response.Content.ReadAsByteArrayAsync()));
        }

        [Fact]
        public async Task CommandsOverHttpFindANodeAndListTheHierarchy()
        {
            using var host = new GameHost(BuildScene);
            // The port was free when probed; the server binds it only on Start.
            var port = Net.FreePort();
            var server = new TestPluginServer(new HttpListenerDefaultFactory(), HostingPlatform.Win32LocalHost, port, new JsonConverter(), new CommunicationPlugin(host.Game));
            server.Start();
            try
            {
                // The path steps are child indexes from the game down: root 0, b 1, c 0.
                var node = Assert.IsType<SceneNode>(await PostCommand(port, new GetObjectCommand { Selector = ById("c"), State = ObjectState.None }));
                Assert.Equal(new short[] { 0, 1, 0 }, node.Path.Steps);
                Assert.Equal(nameof(ContainerNode), node.Type);

                // hierarchy.Root is the game itself, whose single child is root; a and b sit at
                // 0,0 and 0,1, and c under b at 0,1,0.
                var hierarchy = Assert.IsType<SceneHierarchy>(await PostCommand(port, new GetSceneHierarchyCommand()));
                var root = Assert.Single(hierarchy.Root.Children);
                Assert.Equal(new[] { "0,0", "0,1" }, root.Children.Select(child => child.Path.ToString()));
                Assert.Equal("0,1,0", Assert.Single(root.Children[1].Children).Path.ToString());
                Assert.Null(root.Properties);
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>A type that is none of the communicator's: it counts the instances made of it.</summary>
        public sealed class NotACommand
        {
            /// <summary>
            /// Static, so the test can see constructor calls made inside the server's deserializer.
            /// </summary>
            public static int Made;

            public NotACommand()
            {
                Made++;
            }
        }

        [Fact]
        public async Task APayloadOfATypeOutsideTheCommunicatorIsRefusedUnread()
        {
            using var host = new GameHost(BuildScene);
            var port = Net.FreePort();
            var server = new TestPluginServer(new HttpListenerDefaultFactory(), HostingPlatform.Win32LocalHost, port, new JsonConverter(), new CommunicationPlugin(host.Game));
            server.Start();
            try
            {
                var request = new MemoryStream();
                new SharpSerializer(binarySerialization: true).Serialize(new NotACommand(), request);
                // Writing the payload above already made one instance, so the count restarts at 0
                // before the server reads it.
                NotACommand.Made = 0;

                // The query names a real command while the body holds a NotACommand. A 500 with
                // the count still 0 means the payload was refused without any instance being
                // built.
                var response = await Net.Send(port, HttpMethod.Post, "/communicator/processCommand?commandName=" + nameof(GetObjectCommand), new ByteArrayContent(request.ToArray()));
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Equal(0, NotACommand.Made);
                // The communicator's own commands are read as before.
                Assert.IsType<SceneNode>(await PostCommand(port, new GetObjectCommand { Selector = ById("c"), State = ObjectState.None }));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public async Task UnsupportedCommandsAndFailingHandlersAnswerMinusOne()
        {
            using var host = new GameHost(BuildScene);
            // Drives the processor without HTTP; Process returns the response object itself.
            var processor = new CommandProcessor(host.Game);

            // The expectation is an AckResponse with Result -1 and a message naming the
            // unsupported command, not a thrown exception.
            var unsupported = Assert.IsType<AckResponse>(await processor.Process(new DeleteCookiesCommand()));
            Assert.Equal(-1, unsupported.Result);
            Assert.Contains(nameof(DeleteCookiesCommand), unsupported.Message);

            // Nothing matches the selector, so the handler fails on the missing node.
            var failed = Assert.IsType<AckResponse>(await processor.Process(new SendStateMachineEventCommand { Selector = ById("missing"), EventName = "go" }));
            Assert.Equal(-1, failed.Result);

            // With WithSelf false, the test checks only that b's child c is gone afterwards.
            var removed = Assert.IsType<AckResponse>(await processor.Process(new RemoveScenePartCommand { Selector = ById("b"), WithSelf = false }));
            Assert.True(removed.IsOk);
            // GetObject gives null when nothing matches rather than throwing.
            Assert.Null(host.Game.GetObject(ById("c")));
        }

        [Fact]
        public void SelectorsKeepToTheirScopeLimitAndBaseTypes()
        {
            using var host = new GameHost(BuildScene);
            var game = host.Game;
            // ConstTrue matches every node, so the counts show a selector's reach: root, a, b and
            // c make 4.
            var any = new NodeSelectorByPredicate(NodePredicateConst.ConstTrue);

            Assert.Equal(4, game.GetObjects(any).Count());
            // The second argument limits the result: 2 of the 4 matches.
            Assert.Equal(2, game.GetObjects(any, 2).Count());

            // StartFrom scopes the search to b's subtree, b included. Sorting the ids keeps the
            // check independent of walk order.
            var underB = new NodeSelectorByPredicate(NodePredicateConst.ConstTrue) { StartFrom = ById("b") };
            Assert.Equal(new[] { "b", "c" }, game.GetObjects(underB).Select(o => o.Id).OrderBy(id => id));

            // Step 0 picks root under the game, then step 1 picks root's second child, b.
            var byPath = new NodeSelectorByPath(new NodePath().WithStep(0).WithStep(1));
            Assert.Equal("b", game.GetObject(byPath).Id);
            byPath.StartFrom = ById("b");
            // ToList forces the lazy enumeration, so a path selector combined with StartFrom
            // throws inside the lambda.
            Assert.Throws<InvalidOperationException>(() => game.GetObjects(byPath).ToList());

            // CheckBaseTypes lets each ContainerNode match AbstractNode, giving 4. Without it the
            // exact type name must match, and none do.
            var byBaseType = new NodeSelectorByPredicate(new NodePredicateByType { Type = nameof(AbstractNode), CheckBaseTypes = true });
            Assert.Equal(4, game.GetObjects(byBaseType).Count());
            var byOwnType = new NodeSelectorByPredicate(new NodePredicateByType { Type = nameof(AbstractNode) });
            Assert.Empty(game.GetObjects(byOwnType));
        }

        [Fact]
        public async Task TheSearchWalksIntoAnOlderSceneObjectAndTheNodeItsAdapterHosts()
        {
            // A machine as the plugin screen shows it: its older scene object, holding its footer's node through an adapter.
            using var host = new GameHost(game =>
            {
                var footer = new ContainerNode(game) { Id = "footer" };
                var spinButton = new ContainerNode(game) { Id = "spin_button" };
                spinButton.AddChild(new ContainerNode(game) { Id = "label" });
                footer.AddChild(spinButton);
                // The machine is a V2 SceneObject, and footer is reachable only through the
                // SceneObject2Node adapter, so the id search has to cross both.
                var machine = new Evtero.Scene.V2.SceneObject(game) { Id = "machine" };
                machine.AddChild(new Evtero.Scene.V2ToV3Migration.SceneObject2Node(game, footer));
                game.AddChild(machine);
            });
            // The ?. turns a failed lookup into a null-versus-id mismatch rather than a
            // NullReferenceException.
            Assert.Equal("spin_button", host.Game.GetObject(ById("spin_button"))?.Id);

            // The command's answer carries the found node's path (machine, adapter, footer, button) and its children, and
            // that path selects the node again.
            var processor = new CommandProcessor(host.Game);
            // ObjectState.All returns the children too. In 0,0,0,0 each step is first child:
            // machine, adapter, footer, spin_button.
            var node = Assert.IsType<SceneNode>(await processor.Process(new GetObjectCommand { Selector = ById("spin_button"), State = ObjectState.All }));
            Assert.Equal("0,0,0,0", node.Path.ToString());
            Assert.Equal("0,0,0,0,0", Assert.Single(node.Children).Path.ToString());
            // The returned path is fed back as a selector and must reach the same node.
            // ObjectState.Properties fills the Properties map read here by key Id.
            var byPath = Assert.IsType<SceneNode>(await processor.Process(new GetObjectCommand { Selector = new NodeSelectorByPath(node.Path), State = ObjectState.Properties }));
            Assert.Equal("spin_button", byPath.Properties["Id"]);
        }
    }
}
