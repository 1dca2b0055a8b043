/*
 * Exercises the engine's content loading end to end against real files in a temporary folder.
 * TestGame creates the folder, a null platform rooted there and a game over it, and on disposal
 * releases the game and platform and deletes the folder. Each test writes its assets with Write,
 * some of them packed into binary packages with PackageWriter, then loads them through the game's
 * content manager, a pair of hierarchic managers or a package manager. The tests cover caching and
 * unloading, async loading, parent fallback, scenes built from packages and from JSON, stored and
 * zlib-compressed packed files, and XML parsing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Evtero;
using Evtero.Content;
using Evtero.Platform.Null;
using Evtero.Polyline;
using Evtero.Resource.Package;
using Evtero.Resource.Scene.V3;
using Evtero.Scene.V3;
using Evtero.Storage;
using Evtero.Utils;
using Xunit;

namespace EngineContent.Tests
{
    /// <summary>
    /// A game on the null platform over a temporary asset folder.
    /// </summary>
    internal sealed class TestGame : IDisposable
    {
        public readonly string Folder;
        public readonly NullPlatform Platform;
        public readonly DefaultGame Game;

        /// <summary>
        /// create lets a test choose another game type over the same platform; without it a
        /// DefaultGame is made.
        /// </summary>
        public TestGame(Func<NullPlatform, DefaultGame> create = null)
        {
            // A new GUID per instance gives each test its own folder, so no two tests read or
            // delete each other's files.
            Folder = Path.Combine(Path.GetTempPath(), "content-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // Rooting the platform's current directory at the folder lets the tests load assets by
            // names relative to it, such as lines/sheet.json.
            Platform = new NullPlatform(new NullPlatformOptions { CurrentDirectory = Folder });
            Game = create != null ? create(Platform) : new DefaultGame(Platform, 1);
            // The null platform installs its game-loop context on this thread; no loop runs here, so
            // awaits go back to the thread pool.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
        }

        public void Write(string name, string text) => Write(name, Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// Creates any subfolders named in name before writing, and an existing file of that name
        /// is overwritten.
        /// </summary>
        public void Write(string name, byte[] bytes)
        {
            var path = Path.Combine(Folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }

        /// <summary>
        /// Disposes the game before the platform it was built on, then removes the folder and
        /// everything written into it.
        /// </summary>
        public void Dispose()
        {
            Game.Dispose();
            Platform.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    public class ContentTests
    {
        /// <summary>
        /// A polyline sheet in JSON with one line of two points: opaque red at (3, 4) and blue with
        /// alpha 128 at (-1, 7).
        /// </summary>
        private const string Sheet = "{\"lines\":[{\"points\":[{\"point\":{\"x\":3,\"y\":4},\"color\":{\"r\":255,\"g\":0,\"b\":0,\"a\":255}}," +
                                     "{\"point\":{\"x\":-1,\"y\":7},\"color\":{\"r\":0,\"g\":0,\"b\":255,\"a\":128}}]}]}";

        [Fact]
        public void GameContentManagerReadsAnAssetOnceUntilUnloaded()
        {
            using var t = new TestGame();
            t.Write("lines/sheet.json", Sheet);

            // Load caches by name, so the second call returns the same object until UnLoad drops
            // the cache and the file is read again. A missing file gives null rather than an
            // exception.
            var sheet = t.Game.ContentManager.Load<PolylineSheet>("lines/sheet.json");

            Assert.Single(sheet.Lines);
            Assert.Same(sheet, t.Game.ContentManager.Load<PolylineSheet>("lines/sheet.json"));
            t.Game.ContentManager.UnLoad();
            Assert.NotSame(sheet, t.Game.ContentManager.Load<PolylineSheet>("lines/sheet.json"));
            Assert.Null(t.Game.ContentManager.Load<PolylineSheet>("lines/missing.json"));
        }

        [Fact]
        public async System.Threading.Tasks.Task AsyncLoadGoesThroughTheSameReaderAndCache()
        {
            using var t = new TestGame();
            t.Write("data.bin", new byte[] { 1, 2, 3 });

            // LoadAsync stores its result in the same cache as Load, so the later synchronous Load
            // returns the very same array.
            var bytes = await t.Game.ContentManager.LoadAsync<byte[]>("data.bin");

            Assert.Equal(new byte[] { 1, 2, 3 }, bytes);
            Assert.Same(bytes, t.Game.ContentManager.Load<byte[]>("data.bin"));
        }

        [Fact]
        public void ChildManagerFindsWhatOnlyItsParentHolds()
        {
            using var t = new TestGame();
            t.Write("root/shared.bin", new byte[] { 9 });
            t.Write("level/own.bin", new byte[] { 7 });
            // Each manager reads only its own subfolder. root has no parent, while level falls
            // back to root.
            using var root = new HierarchicContentManager(null, new ContentManager(t.Game, new FileStorage(Path.Combine(t.Folder, "root"))));
            using var level = new HierarchicContentManager(root, new ContentManager(t.Game, new FileStorage(Path.Combine(t.Folder, "level"))));

            // shared.bin exists only under root, so the child finds it through its parent; the
            // reverse lookup has no parent to ask and gives null.
            Assert.Equal(new byte[] { 9 }, level.Load<byte[]>("shared.bin"));
            Assert.Equal(new byte[] { 7 }, level.Load<byte[]>("own.bin"));
            Assert.Null(root.Load<byte[]>("own.bin"));
        }

        [Fact]
        public void SceneInAPackageIsBuiltIntoNodesThroughTheGamesSceneReader()
        {
            // GameV3 supplies the scene reader that the package manager below uses to build nodes.
            using var t = new TestGame(p => new GameV3(p, 1));
            var w = new PackageWriter();
            // Property 0 is Position, which holds a Vector2D value.
            w.Add(SectionFetcher.PropertySection, new PropertyData { NameIndex = w.String("Position"), ValueType = PropertyTypeResource.Vector2D });
            // Node type 0 is a container with no properties. Node type 1, on the next line, is an
            // abstract node that has property 0.
            w.Add(SectionFetcher.NodeTypeSection, new NodeTypeData { NodeType = NodeTypeResource.ContainerNode, PropertiesIndicesIndex = w.IntArray(), MethodsIndicesIndex = w.IntArray() });
            w.Add(SectionFetcher.NodeTypeSection, new NodeTypeData { NodeType = NodeTypeResource.AbstractNode, PropertiesIndicesIndex = w.IntArray(0), MethodsIndicesIndex = w.IntArray() });
            // Vector2D record 0, the value the child's Position is set to.
            w.Add(SectionFetcher.Vector2DSection, new Vector2D(12, 34));
            // A container node of type 0 whose only child is node 1, the plain node added below.
            w.Add(SectionFetcher.ContainerSection, new ContainerNodeData
            {
                NodeData = new NodeData { NodeTypeIndex = 0, PropertiesIndicesIndex = w.IntArray(), ValuesIndicesIndex = w.IntArray() },
                ChildrenIndicesIndex = w.IntArray(1),
            });
            // A node of type 1 that sets property 0 to Vector2D record 0, so its position becomes
            // (12, 34).
            w.Add(SectionFetcher.NodeSection, new NodeData { NodeTypeIndex = 1, PropertiesIndicesIndex = w.IntArray(0), ValuesIndicesIndex = w.IntArray(0) });
            // The scene's lists are addressed by the SceneData2 slot constants, so one array
            // covers every slot up to SpineActionBindingIndices. Filling them all with one empty
            // int array leaves every list except the nodes empty.
            var lists = new int[SceneData2.SpineActionBindingIndices + 1];
            Array.Fill(lists, (int)w.IntArray());
            // Children come before their parents: the root is the last node of the scene.
            lists[SceneData2.NodeIndices] = (int)w.IntArray(1, 0);
            // Load finds the scene by this name, not by the package's file name.
            w.Add(SectionFetcher.SceneV31Section, new SceneData2 { NameIndex = w.String("lobby/scene.object"), IndicesArrayIndex = w.IntArray(lists) });
            t.Write("lobby.pkg", w.ToArray());

            using var storage = new FileStorage(t.Folder);
            using var manager = new PackageContentManager(t.Game, storage.CreateBinaryPackage("lobby.pkg", true));
            var root = manager.Load<AbstractNode>("lobby/scene.object");

            var container = Assert.IsType<ContainerNode>(root);
            var child = Assert.Single(container.Children);
            Assert.Equal(new Vector2D(12, 34), child.TransformModel.Position);
            // Unlike the JSON sheet in the first test, each Load of a scene builds a new node
            // tree.
            Assert.NotSame(root, manager.Load<AbstractNode>("lobby/scene.object"));
        }

        [Fact]
        public void JsonSceneIsBuiltIntoSceneObjectsWithTheActionsAndStateMachineItNames()
        {
            using var t = new TestGame(p => new GameV2(p, 1));
            // The scene names its actions and state machine files by bare names, and the test
            // expects them to be found beside it in ui/.
            t.Write("ui/scene.json", "{\"root\": {\"type\": \"scene\", \"animation\": \"actions.json\", \"statemachine\": \"states.json\", \"children\": [" +
                                     "{\"type\": \"sceneObject\", \"properties\": {\"Position\": {\"x\": 3, \"y\": 4.5}}}]}}");
            t.Write("ui/actions.json", "{\"show\": {\"type\": \"Discrete\", \"property\": \"PositionX\", \"value\": 5, \"duration\": 0.5, \"operation\": \"Set\"}}");
            t.Write("ui/states.json", "{\"mode\": \"Exclusive\", \"initial\": \"idle\", \"states\": {" +
                                      "\"idle\": {\"type\": \"state\", \"onEnter\": \"show\"}, \"over\": {\"type\": \"finalState\"}}}");

            var root = t.Game.ContentManager.Load<Evtero.Scene.V2.SceneObject>("ui/scene.json");

            var child = Assert.Single(root.Children);
            Assert.Equal(new Vector2D(3, 4.5f), child.TransformModel.Position);
            Assert.True(root.Actions.ContainsKey("show"));
            // The Exclusive mode yields an ExclusiveState whose initial state and two child states
            // come from states.json.
            var machine = Assert.IsType<Evtero.Fsm.ExclusiveState>(root.StateMachine);
            Assert.Equal("idle", machine.InitialState.Id);
            Assert.Equal(2, machine.Children.Count);
        }

        [Fact]
        public void PackageContentManagerOpensPackedFilesStoredAndCompressed()
        {
            using var t = new TestGame();
            var writer = new PackageWriter();
            // a.txt is kept as plain bytes. b.txt, 5000 repeated characters, is zlib-compressed,
            // and the section block is compressed too, so the manager must inflate both layers.
            writer.File("texts/a.txt", Encoding.UTF8.GetBytes("stored"));
            writer.File("texts/b.txt", Encoding.UTF8.GetBytes(new string('z', 5000)), compressed: true);
            t.Write("assets.pkg", writer.ToArray(compressSections: true));

            using var storage = new FileStorage(t.Folder);
            using var source = storage.CreateBinaryPackage("assets.pkg", true);
            using var manager = new PackageContentManager(t.Game, source);

            using (var a = manager.OpenStream("texts/a.txt"))
                Assert.Equal("stored", new StreamReader(a).ReadToEnd());
            using (var b = manager.OpenStream("texts/b.txt"))
                Assert.Equal(new string('z', 5000), new StreamReader(b).ReadToEnd());
            // A name with no packed file gives null.
            Assert.Null(manager.OpenStream("texts/c.txt"));
            // Load<byte[]> returns the packed file's bytes, which here start with the letters of
            // "stored".
            Assert.Equal(new byte[] { (byte)'s', (byte)'t' }, manager.Load<byte[]>("texts/a.txt")[..2]);
        }

        [Fact]
        public void XmlResourceIsParsedIntoElementsAttributesAndText()
        {
            Evtero.Internal.NativeBindings.NativeInitializer.Initialize();
            using var t = new TestGame();
            // The document mixes an XML declaration, a comment, an escaped ampersand, a
            // single-quoted attribute, a CDATA section and an empty element.
            t.Write("games/config.xml", "<?xml version=\"1.0\"?>\n<minigame id=\"7\"><!-- rounds --><rounds>" +
                                        "<round n=\"1\">pick &amp; win</round><bonus/><round n='2'><![CDATA[<none>]]></round></rounds></minigame>");

            using var stream = t.Game.ContentManager.OpenStream("games/config.xml");
            using var xml = Evtero.Xml.Xml.Load(stream);

            Assert.Equal("minigame", xml.Root.Name);
            Assert.Equal("7", xml.Root.Attribute("id"));
            Assert.Null(xml.Root.Attribute("size"));
            var rounds = xml.Root.Element("rounds").Elements("round").ToArray();
            Assert.Equal(new[] { "1", "2" }, rounds.Select(r => r.Attribute("n")));
            // Text decodes &amp; and returns CDATA content literally, and attribute values in
            // either kind of quotes read back alike.
            Assert.Equal(new[] { "pick & win", "<none>" }, rounds.Select(r => r.Text));
            // Elements() with no name yields only child elements in document order, so the comment
            // is left out and the empty bonus element is included.
            Assert.Equal(new[] { "round", "bonus", "round" }, xml.Root.Element("rounds").Elements().Select(e => e.Name));

            // A node made in code, as the mini games build their data.
            var data = new Evtero.Xml.XmlNode("data");
            data.AddAtrribute("value", "5");
            // Inserting at index 0 puts the new node before rounds, and Element then finds it by
            // name.
            xml.Root.InsertChild(data, 0);
            Assert.Equal("5", xml.Root.Element("data").Attribute("value"));
        }
    }
}
