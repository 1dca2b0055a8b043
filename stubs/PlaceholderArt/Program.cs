// Stand-in tool: makes the missing art's blank placeholders. The source tree holds none of the
// scenes that the lobby and the machines read (V3 scenes come only in the engine's binary packages,
// .bip), nor the machines' packages; this writes, from a plain-text list of the nodes that the code
// looks up (scenes.txt, machines.txt), one package a folder with those scenes: each node its type and
// id, no art. 012's build runs it into base.apk's assets.
//
// The list: "scene FOLDER/NAME.object" starts a scene; each following line is a node, "TYPE ID"
// (TYPE a node type of NodeTypeResource) or "TYPE ID [X,Y,]WIDTHxHEIGHT" (a ButtonNode's touch area,
// any other node's bounds, which the code lays its content out in; X,Y 0,0 unless given), its depth
// by its indent (two spaces a level); the first node is the scene's root; "sound PATH" writes a
// blank (silent) sound at that path; "polyline FOLDER/NAME COUNT" packs, beside the folder's scenes,
// a sheet of COUNT straight lines across five points (a machine's win lines); "package NAME" starts a
// machine's package, NAME.zip at the output's root, that holds the following lines' files (its
// scenes' FOLDER/placeholder.bip) up to the next "package"; "file PATH TEXT" writes TEXT (the rest of
// the line) at PATH; "#" starts a comment.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Evtero.Resource.Package;
using Evtero.Resource.Scene.V3;

namespace PlaceholderArt
{
    public static class Program
    {
        private sealed class Node
        {
            public string Type;
            public string Id;
            public Evtero.Rectangle? Bounds;
            public Evtero.Rectangle? TouchArea;
            public readonly List<Node> Children = new List<Node>();
        }

        /// <summary>
        /// PlaceholderArt LIST OUTPUT: writes OUTPUT/FOLDER/placeholder.bip a folder of the list's scenes, and each
        /// package's files as OUTPUT/NAME.zip.
        /// </summary>
        public static int Main(string[] args)
        {
            // Each package's scenes, win lines and files; the first (no name) the output's own folder.
            var packages = new List<(string Name, List<(string Path, Node Root)> Scenes, List<(string Path, int Count)> Polylines, SortedDictionary<string, byte[]> Files)>();
            void StartPackage(string name) => packages.Add((name, new List<(string, Node)>(), new List<(string, int)>(), new SortedDictionary<string, byte[]>(StringComparer.Ordinal)));
            StartPackage(null);
            var path = new List<Node>();
            foreach (var raw in File.ReadAllLines(args[0]))
            {
                var line = raw.Split('#')[0].TrimEnd();
                if (line.Length == 0)
                    continue;
                var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var depth = (line.Length - line.TrimStart().Length) / 2;
                var (_, scenes, polylines, files) = packages[^1];
                switch (words[0])
                {
                    case "package":
                        StartPackage(words[1]);
                        continue;
                    case "file":
                        files[words[1]] = Encoding.UTF8.GetBytes(line.Trim().Split(' ', 3).ElementAtOrDefault(2) ?? "");
                        continue;
                    case "sound":
                        files[words[1]] = SilentWav();
                        continue;
                    case "polyline":
                        polylines.Add((words[1], int.Parse(words[2])));
                        continue;
                }
                var node = new Node { Type = words[0], Id = words[1] };
                if (words.Length > 2)
                {
                    var at = words[2].Split(',');
                    var size = at[^1].Split('x').Select(int.Parse).ToArray();
                    var rectangle = new Evtero.Rectangle(at.Length > 1 ? int.Parse(at[0]) : 0, at.Length > 1 ? int.Parse(at[1]) : 0, size[0], size[1]);
                    if (node.Type == nameof(NodeTypeResource.ButtonNode))
                        node.TouchArea = rectangle;
                    else
                        node.Bounds = rectangle;
                }
                if (words[0] == "scene")
                    scenes.Add((words[1], null));
                else if (depth == 0)
                    scenes[^1] = (scenes[^1].Path, node);
                else
                    path[depth - 1].Children.Add(node);
                path.RemoveRange(depth, path.Count - depth);
                path.Add(node);
            }

            // (a scene at the package's root, its folder none: the package's own placeholder.bip)
            static string Folder(string path) => path.Substring(0, Math.Max(0, path.LastIndexOf('/')));
            foreach (var (name, scenes, polylines, files) in packages)
            {
                foreach (var folder in scenes.Select(s => Folder(s.Path)).Concat(polylines.Select(p => Folder(p.Path))).Distinct())
                {
                    files[(folder + "/placeholder.bip").TrimStart('/')] = Package(
                        scenes.Where(s => Folder(s.Path) == folder).Select(s => (Path.GetFileName(s.Path), s.Root)).ToList(),
                        polylines.Where(p => Folder(p.Path) == folder).Select(p => (Path.GetFileName(p.Path), p.Count)).ToList());
                }
                if (name == null)
                {
                    foreach (var file in files)
                        Write(Path.Combine(args[1], file.Key), file.Value);
                    continue;
                }
                // A machine's package as the device keeps one: a zip, its entries' times fixed, so an unchanged one's bytes stay.
                var zip = new MemoryStream();
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                {
                    foreach (var file in files)
                    {
                        var entry = archive.CreateEntry(file.Key, CompressionLevel.NoCompression);
                        entry.LastWriteTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
                        using var stream = entry.Open();
                        stream.Write(file.Value);
                    }
                }
                Write(Path.Combine(args[1], name + ".zip"), zip.ToArray());
            }
            return 0;
        }

        private static void Write(string file, byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // An unchanged file keeps its time, so the app's package is not made again.
            if (!File.Exists(file) || !File.ReadAllBytes(file).AsSpan().SequenceEqual(bytes))
                File.WriteAllBytes(file, bytes);
        }

        /// <summary>A tenth of a second of silence as a WAV file (mono, 16-bit PCM at 22050 Hz).</summary>
        private static byte[] SilentWav()
        {
            const int Rate = 22050, DataSize = Rate / 10 * 2;
            var file = new MemoryStream();
            var w = new BinaryWriter(file);
            w.Write(Encoding.ASCII.GetBytes("RIFF"));
            w.Write(36 + DataSize);
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16);
            w.Write((short)1);
            w.Write((short)1);
            w.Write(Rate);
            w.Write(Rate * 2);
            w.Write((short)2);
            w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data"));
            w.Write(DataSize);
            w.Write(new byte[DataSize]);
            return file.ToArray();
        }

        /// <summary>
        /// A package as the engine's BinaryPackage reads it: header, sections (an id, a byte size, a
        /// count, the records). Every node is a container record (a leaf has no children), written
        /// children first; each scene lists its nodes in that order, its root last.
        /// </summary>
        private static byte[] Package(List<(string Name, Node Root)> scenes, List<(string Name, int Count)> polylines)
        {
            var strings = new List<string> { "Id", "BoundingRect", "TouchArea" };
            var ints = new List<int>();
            var arrays = new List<ArrayData>();
            var types = new List<int>();
            var nodes = new List<byte[]>();
            var sceneRecords = new List<byte[]>();
            uint IntArray(params int[] values)
            {
                arrays.Add(new ArrayData { Count = values.Length, Offset = ints.Count });
                ints.AddRange(values);
                return (uint)(arrays.Count - 1);
            }
            var rectangles = new List<byte[]>();
            int Rectangle(Evtero.Rectangle rectangle)
            {
                rectangles.Add(Bytes(rectangle));
                return rectangles.Count - 1;
            }
            uint String(string s)
            {
                strings.Add(s);
                return (uint)(strings.Count - 1);
            }
            // A control node's state machine: one state of its id, with no states under it (no art's states to go to).
            var states = new List<byte[]>();
            var stateBindings = new List<byte[]>();
            int Write(Node node, List<int> order, List<int> sceneStates, List<int> sceneBindings)
            {
                var children = node.Children.Select(c => Write(c, order, sceneStates, sceneBindings)).ToArray();
                var type = (int)(typeof(NodeTypeResource).GetField(node.Type)?.GetRawConstantValue()
                                 ?? throw new InvalidDataException($"No node type {node.Type}"));
                if (!types.Contains(type))
                    types.Add(type);
                nodes.Add(Bytes(new ContainerNodeData
                {
                    // Its id (the types' first property, a string), its bounds where it has them (the second) and a button's
                    // touch area (the third, a button type's alone).
                    NodeData = new NodeData
                    {
                        NodeTypeIndex = types.IndexOf(type),
                        PropertiesIndicesIndex = IntArray(new[] { 0 }.Concat(node.Bounds != null ? new[] { 1 } : new int[0]).Concat(node.TouchArea != null ? new[] { 2 } : new int[0]).ToArray()),
                        ValuesIndicesIndex = IntArray(new[] { (int)String(node.Id) }.Concat(new[] { node.Bounds, node.TouchArea }.Where(r => r != null).Select(r => Rectangle(r.Value))).ToArray()),
                    },
                    // A child by its distance back from its parent in the scene's nodes.
                    ChildrenIndicesIndex = IntArray(children.Select(c => order.Count - c).ToArray()),
                }));
                order.Add(nodes.Count - 1);
                if (node.Type == nameof(NodeTypeResource.ControlNode))
                {
                    states.Add(Bytes(new StateData { StateType = 0, IdIndex = String(node.Id), ChildrenIndicesIndex = IntArray() }));
                    sceneStates.Add(states.Count - 1);
                    stateBindings.Add(Bytes(new StateBindingData { NodeIndex = (uint)(order.Count - 1), StateIndex = (uint)(sceneStates.Count - 1) }));
                    sceneBindings.Add(stateBindings.Count - 1);
                }
                return order.Count - 1;
            }
            foreach (var (name, root) in scenes)
            {
                var order = new List<int>();
                var sceneStates = new List<int>();
                var sceneBindings = new List<int>();
                Write(root, order, sceneStates, sceneBindings);
                // The scene's lists by their slots (SceneData2): its nodes, none of the slots between, its states and their bindings.
                var lists = new[] { (int)IntArray(order.ToArray()) }.Concat(Enumerable.Range(1, 6).Select(_ => (int)IntArray()))
                    .Append((int)IntArray(sceneStates.ToArray())).Append((int)IntArray(sceneBindings.ToArray())).ToArray();
                sceneRecords.Add(Bytes(new SceneData2 { NameIndex = String(name), IndicesArrayIndex = IntArray(lists) }));
            }

            // Each line's points by their vector and colour (all white), a point's pair after the other.
            var vectors = new List<byte[]>();
            var polylineRecords = new List<byte[]>();
            foreach (var (name, count) in polylines)
            {
                var lines = Enumerable.Range(0, count).Select(line => (int)IntArray(Enumerable.Range(0, 5).SelectMany(point =>
                {
                    vectors.Add(Bytes(new Evtero.Vector2D(point * 100, line * 10)));
                    return new[] { vectors.Count - 1, 0 };
                }).ToArray())).ToArray();
                polylineRecords.Add(Bytes(new PolylineData { NameIndex = String(name), LinesIndicesIndex = IntArray(lines) }));
            }

            var sections = new List<(int Id, List<byte[]> Records)>
            {
                (SectionFetcher.PropertySection, new List<byte[]>
                {
                    Bytes(new PropertyData { NameIndex = 0, ValueType = PropertyTypeResource.String }),
                    Bytes(new PropertyData { NameIndex = 1, ValueType = PropertyTypeResource.Rectangle }),
                    Bytes(new PropertyData { NameIndex = 2, ValueType = PropertyTypeResource.Rectangle }),
                }),
                (SectionFetcher.NodeTypeSection, types.ConvertAll(t => Bytes(new NodeTypeData
                {
                    NodeType = t,
                    PropertiesIndicesIndex = t == NodeTypeResource.ButtonNode ? IntArray(0, 1, 2) : IntArray(0, 1),
                    MethodsIndicesIndex = IntArray(),
                }))),
                (SectionFetcher.RectangleSection, rectangles),
                (SectionFetcher.StateSection, states),
                (SectionFetcher.StateBindingSection, stateBindings),
                (SectionFetcher.ContainerSection, nodes),
                (SectionFetcher.SceneV31Section, sceneRecords),
            };
            var text = new MemoryStream();
            var stringRecords = new List<byte[]>();
            foreach (var s in strings)
            {
                var utf8 = Encoding.UTF8.GetBytes(s);
                stringRecords.Add(Bytes(new StringData { Length = utf8.Length, Offset = (int)text.Length }));
                text.Write(utf8);
            }
            if (polylineRecords.Count > 0)
            {
                sections.Add((SectionFetcher.Vector2DSection, vectors));
                sections.Add((SectionFetcher.ColorFSection, new List<byte[]> { Bytes(Evtero.ColorF.White) }));
                sections.Add((SectionFetcher.PolylineSection, polylineRecords));
            }
            sections.Add((SectionFetcher.StringSection, stringRecords));
            sections.Add((SectionFetcher.ByteSection, text.ToArray().Select(b => new[] { b }).ToList()));
            sections.Add((SectionFetcher.IntSection, ints.ConvertAll(i => Bytes(i))));
            sections.Add((SectionFetcher.IntArraySection, arrays.ConvertAll(a => Bytes(a))));

            var body = new MemoryStream();
            var w = new BinaryWriter(body);
            foreach (var (id, records) in sections)
            {
                w.Write(id);
                w.Write((uint)(4 + records.Sum(r => r.Length)));
                w.Write(records.Count);
                foreach (var r in records)
                    w.Write(r);
            }
            var file = new MemoryStream();
            file.Write(Bytes(new FileHeader { FourCC = unchecked((uint)PackageFile.SV3a) }));
            file.Write(Bytes(new SectionHeader { SectionsCount = (uint)sections.Count, SectionsSize = (uint)body.Length, UncompressedSize = (uint)body.Length }));
            file.Write(body.ToArray());
            return file.ToArray();
        }

        private static byte[] Bytes<T>(T value) where T : struct => MemoryMarshal.AsBytes(new[] { value }.AsSpan()).ToArray();
    }
}
