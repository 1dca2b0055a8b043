// Stand-in tool: makes the missing art's blank placeholders. The first commit holds none of the
// scenes that the lobby reads (V3 scenes come only in the engine's binary packages, .bip); this
// writes, from a plain-text list of the nodes that the code looks up (scenes.txt), one package a
// folder with those scenes: each node its type and id, no art. 012's build runs it into base.apk's
// assets.
//
// The list: "scene FOLDER/NAME.object" starts a scene; each following line is a node, "TYPE ID"
// (TYPE a node type of NodeTypeResource), its depth by its indent (two spaces a level); the first
// node is the scene's root; "#" starts a comment.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Evtero.Resource.Package;
using Evtero.Resource.Scene.V3;

namespace PlaceholderArt
{
    internal static class Program
    {
        private sealed class Node
        {
            public string Type;
            public string Id;
            public readonly List<Node> Children = new List<Node>();
        }

        /// <summary>PlaceholderArt LIST OUTPUT: writes OUTPUT/FOLDER/placeholder.bip a folder of the list's scenes.</summary>
        private static int Main(string[] args)
        {
            var scenes = new List<(string Path, Node Root)>();
            var path = new List<Node>();
            foreach (var raw in File.ReadAllLines(args[0]))
            {
                var line = raw.Split('#')[0].TrimEnd();
                if (line.Length == 0)
                    continue;
                var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var depth = (line.Length - line.TrimStart().Length) / 2;
                var node = new Node { Type = words[0], Id = words[1] };
                if (words[0] == "scene")
                    scenes.Add((words[1], null));
                else if (depth == 0)
                    scenes[^1] = (scenes[^1].Path, node);
                else
                    path[depth - 1].Children.Add(node);
                path.RemoveRange(depth, path.Count - depth);
                path.Add(node);
            }

            var folders = scenes.GroupBy(s => s.Path.Substring(0, s.Path.LastIndexOf('/')), s => (Path.GetFileName(s.Path), s.Root));
            foreach (var pair in folders)
            {
                var file = Path.Combine(args[1], pair.Key, "placeholder.bip");
                var bytes = Package(pair.ToList());
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // An unchanged package keeps its time, so the app's package is not made again.
                if (!File.Exists(file) || !File.ReadAllBytes(file).AsSpan().SequenceEqual(bytes))
                    File.WriteAllBytes(file, bytes);
            }
            return 0;
        }

        /// <summary>
        /// A package as the engine's BinaryPackage reads it: header, sections (an id, a byte size, a
        /// count, the records). Every node is a container record (a leaf has no children), written
        /// children first; each scene lists its nodes in that order, its root last.
        /// </summary>
        private static byte[] Package(List<(string Name, Node Root)> scenes)
        {
            var strings = new List<string> { "Id" };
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
            uint String(string s)
            {
                strings.Add(s);
                return (uint)(strings.Count - 1);
            }
            int Write(Node node, List<int> order)
            {
                var children = node.Children.Select(c => Write(c, order)).ToArray();
                var type = (int)(typeof(NodeTypeResource).GetField(node.Type)?.GetRawConstantValue()
                                 ?? throw new InvalidDataException($"No node type {node.Type}"));
                if (!types.Contains(type))
                    types.Add(type);
                nodes.Add(Bytes(new ContainerNodeData
                {
                    // Its one property, the type's first: the id, a string.
                    NodeData = new NodeData { NodeTypeIndex = types.IndexOf(type), PropertiesIndicesIndex = IntArray(0), ValuesIndicesIndex = IntArray((int)String(node.Id)) },
                    // A child by its distance back from its parent in the scene's nodes.
                    ChildrenIndicesIndex = IntArray(children.Select(c => order.Count - c).ToArray()),
                }));
                order.Add(nodes.Count - 1);
                return order.Count - 1;
            }
            foreach (var (name, root) in scenes)
            {
                var order = new List<int>();
                Write(root, order);
                sceneRecords.Add(Bytes(new SceneData2 { NameIndex = String(name), IndicesArrayIndex = IntArray(new[] { (int)IntArray(order.ToArray()) }) }));
            }

            var sections = new List<(int Id, List<byte[]> Records)>
            {
                (SectionFetcher.PropertySection, new List<byte[]> { Bytes(new PropertyData { NameIndex = 0, ValueType = PropertyTypeResource.String }) }),
                (SectionFetcher.NodeTypeSection, types.ConvertAll(t => Bytes(new NodeTypeData { NodeType = t, PropertiesIndicesIndex = IntArray(0), MethodsIndicesIndex = IntArray() }))),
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
