/*
 * Runs the V2 automation test plugin's HTTP server against a small scene in a hosted game and
 * checks what it reports. The checks cover the scene tree with on-screen visibility and
 * touchability, elements filtered by type, single attributes as plain text, and 404 for an unknown
 * id. The scene comes from BuildScene, handed to GameHost. The server is stopped in finally,
 * before the host is disposed at the end of the method.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using AutomationApi.V2.Plugins;
using Evtero;
using Evtero.Scene.V2;
using HttpListener;
using HttpServer.AutomationApi;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Automation.Tests
{
    public class AutomationApiTests
    {
        /// <summary>
        /// On an 800x600 screen: panel(inside, outside, hidden). "outside" lies right of the screen,
        /// "hidden" is switched off.
        /// </summary>
        private static void BuildScene(GameV3 game)
        {
            var panel = new SceneObject(game) { Id = "panel", BoundingRect = new Rectangle(0, 0, 100, 100) };
            var inside = new SceneObject(game) { Id = "inside", BoundingRect = new Rectangle(0, 0, 20, 20), IsTouchable = true, TouchableArea = new Rectangle(0, 0, 20, 20) };
            var outside = new SceneObject(game) { Id = "outside", BoundingRect = new Rectangle(0, 0, 20, 20), IsTouchable = true, TouchableArea = new Rectangle(0, 0, 20, 20) };
            // At x = 5000 this child lies far past the 800-wide screen, though its own Visible
            // flag stays true.
            outside.TransformModel.Position = new Vector2D(5000, 0);
            var hidden = new SceneObject(game) { Id = "hidden", BoundingRect = new Rectangle(0, 0, 20, 20) };
            hidden.Visible = false;
            panel.AddChild(inside);
            panel.AddChild(outside);
            panel.AddChild(hidden);
            game.AddChild(panel);
        }

        /// <summary>
        /// Returns status and body together so callers can compare both in one tuple assertion.
        /// </summary>
        private static async Task<(HttpStatusCode, string)> Get(int port, string pathAndQuery)
        {
            var response = await Net.Send(port, HttpMethod.Get, pathAndQuery);
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task PluginGivesTheTreeElementsAndAttributesAsSeenOnScreen()
        {
            using var host = new GameHost(BuildScene);
            var port = Net.FreePort();
            var server = new TestPluginServer(new HttpListenerDefaultFactory(), HostingPlatform.Win32LocalHost, port, new JsonConverter(), new EvteroTestPluginV2(host.Game));
            server.Start();
            try
            {
                var (status, body) = await Get(port, "/scene/tree");
                Assert.Equal(HttpStatusCode.OK, status);
                var tree = JObject.Parse(body);
                Assert.Equal("Game", (string)tree["type"]);
                var panel = (JObject)Assert.Single(tree["children"]);
                Assert.Equal("panel", (string)panel["id"]);
                Assert.Equal("Container", (string)panel["type"]);
                Assert.True((bool)panel["visible"]);
                var children = panel["children"].ToDictionary(c => (string)c["id"]);
                Assert.True((bool)children["inside"]["visible"]);
                Assert.True((bool)children["inside"]["touchable"]);
                // "outside" is reported neither visible nor touchable because it is off screen,
                // while "hidden" is invisible because its flag is off.
                Assert.False((bool)children["outside"]["visible"]);
                Assert.False((bool)children["outside"]["touchable"]);
                Assert.False((bool)children["hidden"]["visible"]);

                (status, body) = await Get(port, "/scene/elements?type=Container");
                // All four objects are reported as Container; the ids are sorted before comparing,
                // so the server's order is not checked.
                Assert.Equal(new[] { "hidden", "inside", "outside", "panel" }, JArray.Parse(body).Select(e => (string)e["id"]).OrderBy(id => id));

                // The attribute endpoint answers with bare text, with booleans in .NET's
                // "True"/"False" form; Visible here follows on-screen visibility, as it does in
                // the tree.
                Assert.Equal((HttpStatusCode.OK, "False"), await Get(port, "/scene/attribute?id=outside&name=Visible"));
                Assert.Equal((HttpStatusCode.OK, "True"), await Get(port, "/scene/attribute?id=inside&name=Touchable"));
                Assert.Equal((HttpStatusCode.OK, "inside"), await Get(port, "/scene/attribute?id=inside&name=Id"));
                Assert.Equal(HttpStatusCode.NotFound, (await Get(port, "/scene/attribute?id=nowhere&name=Visible")).Item1);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
