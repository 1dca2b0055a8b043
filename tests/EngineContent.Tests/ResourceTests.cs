/*
 * Checks resource readers against input built by hand. Most tests build a binary package with
 * PackageWriter, open it with BinaryPackage and read resources by name and type, checking that
 * index arrays select, reorder and pair records across sections. The rest pass text or binary
 * streams to DefaultResourceProvider, the particle emitter reader and JsonReader, including inputs
 * each reader must reject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Evtero;
using Evtero.Json;
using Evtero.Media;
using Evtero.Resource.BitmapFont;
using Evtero.Resource.Package;
using Evtero.Resource.Scene.V3;
using Evtero.Resource.Sprite;
using Evtero.Resource.Texture;
using Evtero.Graphics;
using Evtero.Images;
using Evtero.Particles.Emotion;
using Evtero.Resource.Mesh;
using Evtero.Resource.Particles;
using Xunit;

namespace EngineContent.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void PackageResolvesSpriteFramesAndFontGlyphsThroughItsIndexArrays()
        {
            var w = new PackageWriter();
            var frame0 = new SpriteFrameResource { SourceRectangle = new Rectangle(0, 0, 8, 8), Dimension = new Size(8, 8) };
            var frame1 = new SpriteFrameResource { SourceRectangle = new Rectangle(8, 0, 4, 6), Offset = new Point(1, 2), Dimension = new Size(6, 8) };
            w.Add(SectionFetcher.SpriteFrameSection, frame0);
            w.Add(SectionFetcher.SpriteFrameSection, frame1);
            // FramesIndicesIndex lists frame 1 before frame 0, so the sprite's Frames come back in
            // that order.
            w.Add(SectionFetcher.SpriteSheetSection, new SpriteSheetData
            {
                NameIndex = w.String("ui/buttons"),
                TextureNameIndex = w.String("ui/buttons.png"),
                FramesIndicesIndex = w.IntArray(1, 0),
            });
            // Glyph records 0 and 1, which the glyph map below takes in that order.
            w.Add(SectionFetcher.GlyphFrameSection, new GlyphResource { Id = 'A', XAdvance = 9, SourceRectangle = new Rectangle(0, 0, 8, 10) });
            w.Add(SectionFetcher.GlyphFrameSection, new GlyphResource { Id = 'V', XAdvance = 8 });
            w.Add(SectionFetcher.GlyphMapSection, new GlyphMapData
            {
                NameIndex = w.String("fonts/main"),
                LineHeight = 12,
                BaseLine = 10,
                TextureNameIndex = w.String("fonts/main.png"),
                GlyphsIndicesIndex = w.IntArray(0, 1),
                KerningsIndicesIndex = w.IntArray(('A' << 16) | 'V', -2),
            });
            // The option is named after the texture file. The test expects the Scale flag to give
            // Scale.FitOutSize with the data ints 64 and 32 as OutSize.
            w.Add(SectionFetcher.TextureOptionSection, new TextureOptionData
            {
                NameIndex = w.String("ui/buttons.png"),
                Flags = (uint)(TextureOptionFlags.Scale | TextureOptionFlags.GenerateMips),
                DataIndicesIndex = w.IntArray(64, 32),
            });

            using var package = new BinaryPackage(new MemoryStream(w.ToArray()));

            var sprite = package.ReadResource<SpriteResource>("ui/buttons");
            Assert.Equal("ui/buttons.png", sprite.TextureName);
            Assert.Equal(new[] { frame1.SourceRectangle, frame0.SourceRectangle }, new[] { sprite.Frames[0].SourceRectangle, sprite.Frames[1].SourceRectangle });
            Assert.Equal(new Point(1, 2), sprite.Frames[0].Offset);

            var font = package.ReadResource<BitmapFontResource>("fonts/main");
            Assert.Equal("fonts/main.png", font.TextureName);
            Assert.Equal(new[] { (int)'A', 'V' }, new[] { font.Glyphs[0].Id, font.Glyphs[1].Id });
            Assert.Equal((12, 10), (font.LineHeight, font.BaseLine));
            Assert.Equal(-2, font.Kernings[('A' << 16) | 'V']);

            var option = package.ReadResource<TextureOptionResource>("ui/buttons.png");
            Assert.True(option.GenerateMips);
            Assert.Equal(Option.Scale.FitOutSize, option.ImageOption.Scale);
            Assert.Equal(new Size(64, 32), option.ImageOption.OutSize);

            // Lookups go by type as well as name: fonts/main exists only as a glyph map, so asking
            // for a sprite gives null, and GetEntries lists sprite names only.
            Assert.Null(package.ReadResource<SpriteResource>("fonts/main"));
            Assert.Equal(new[] { "ui/buttons" }, package.GetEntries<SpriteResource>());
        }

        [Fact]
        public void PackagePolylinesAndTextureSheetsFollowTheirIndexArrays()
        {
            var w = new PackageWriter();
            // Each Add returns the record's index in its section, kept here for the arrays below.
            int a = w.Add(SectionFetcher.Vector2DSection, new Vector2D(3, 4));
            int b = w.Add(SectionFetcher.Vector2DSection, new Vector2D(-1, 7));
            int red = w.Add(SectionFetcher.ColorFSection, new ColorF(1, 0, 0, 1));
            int blue = w.Add(SectionFetcher.ColorFSection, new ColorF(0, 0, 1, 0.5f));
            // A line is an int array of alternating point and colour indices. first gives red (3,
            // 4) and then blue (-1, 7); second gives a single red point at (-1, 7).
            uint first = w.IntArray(a, red, b, blue), second = w.IntArray(b, red);
            w.Add(SectionFetcher.PolylineSection, new PolylineData { NameIndex = w.String("slot/lines"), LinesIndicesIndex = w.IntArray((int)first, (int)second) });
            int r0 = w.Add(SectionFetcher.RectangleSection, new Rectangle(0, 0, 16, 16));
            int r1 = w.Add(SectionFetcher.RectangleSection, new Rectangle(16, 0, 8, 16));
            // A texture sheet record is one int-array index: the sheet name, then pairs of a
            // texture name and a rectangle index. Frame 0 is coin1 with r1 and frame 1 is coin2
            // with r0.
            w.Add(SectionFetcher.TextureSheetSection, w.IntArray((int)w.String("fx/coins"), (int)w.String("fx/coin1.png"), r1, (int)w.String("fx/coin2.png"), r0));

            using var package = new BinaryPackage(new MemoryStream(w.ToArray()));

            var lines = package.ReadResource<Evtero.Polyline.PolylineSheet>("slot/lines");
            Assert.Equal(2, lines.Lines.Length);
            Assert.Equal(new[] { new Vector2D(3, 4), new Vector2D(-1, 7) }, Array.ConvertAll(lines.Lines[0].Points, p => p.Point));
            // Float colours are expected back as bytes, so alpha 0.5 becomes 128 and 1 becomes
            // 255.
            Assert.Equal(new Color(0, 0, 255, 128), lines.Lines[0].Points[1].Color);
            Assert.Equal(new Color(255, 0, 0, 255), Assert.Single(lines.Lines[1].Points).Color);

            var sheet = package.ReadResource<TextureSheetResource>("fx/coins");
            Assert.Equal(new[] { "fx/coin1.png", "fx/coin2.png" }, Array.ConvertAll(sheet.TextureFrames, f => f.TextureName));
            Assert.Equal(new Rectangle(16, 0, 8, 16), sheet.TextureFrames[0].SourceFrame);
            Assert.Null(package.ReadResource<TextureSheetResource>("slot/lines"));
        }

        [Fact]
        public void PackageSceneDecodesNodeValuesByPropertyTypeAndNumbersNodesAcrossSections()
        {
            var w = new PackageWriter();
            // Property 0 is Alpha, a float, and property 1 is Text, a string.
            w.Add(SectionFetcher.PropertySection, new PropertyData { NameIndex = w.String("Alpha"), ValueType = PropertyTypeResource.Float });
            w.Add(SectionFetcher.PropertySection, new PropertyData { NameIndex = w.String("Text"), ValueType = PropertyTypeResource.String });
            w.Add(SectionFetcher.NodeTypeSection, new NodeTypeData { NodeType = NodeTypeResource.ContainerNode, PropertiesIndicesIndex = w.IntArray(0, 1), MethodsIndicesIndex = w.IntArray() });
            // A user node type written as UserTypes + 2 is expected back as NodeTypesCount + 2.
            w.Add(SectionFetcher.NodeTypeSection, new NodeTypeData { NodeType = NodeTypeResource.UserTypes + 2, PropertiesIndicesIndex = w.IntArray(), MethodsIndicesIndex = w.IntArray() });
            // Float values are stored as their bit pattern in the int section, and half is that
            // int's index.
            var half = w.Int(BitConverter.SingleToInt32Bits(0.5f));
            var hello = (int)w.String("hello");
            w.Add(SectionFetcher.ContainerSection, new ContainerNodeData
            {
                NodeData = new NodeData { NodeTypeIndex = 0, PropertiesIndicesIndex = w.IntArray(1, 0), ValuesIndicesIndex = w.IntArray(hello, half) },
                ChildrenIndicesIndex = w.IntArray(1),
            });
            w.Add(SectionFetcher.NodeSection, new NodeData { NodeTypeIndex = 1, PropertiesIndicesIndex = w.IntArray(), ValuesIndicesIndex = w.IntArray() });
            // A discrete float action reading the same int-section value, with a duration of 250.
            w.Add(SectionFetcher.DiscreteSection, new DiscreteActionData { ValueType = PropertyTypeResource.Float, ValueIndex = half, Duration = 250 });
            // The sequence record is only an int-array index, here of the list [1].
            w.Add(SectionFetcher.SequenceSection, (int)w.IntArray(1));
            var lists = new int[SceneData2.SpineActionBindingIndices + 1];
            var empty = (int)w.IntArray();
            Array.Fill(lists, empty);
            // NodesIndices come back as listed, (1, 0), while Nodes[0] is still the container, so
            // Nodes follows the node numbering rather than this list.
            lists[SceneData2.NodeIndices] = (int)w.IntArray(1, 0);
            // Actions 0 and 1 are the discrete action and the sequence action, numbered across
            // their sections in that order.
            lists[SceneData2.ActionIndicies] = (int)w.IntArray(0, 1);
            w.Add(SectionFetcher.SceneV31Section, new SceneData2 { NameIndex = w.String("scenes/main"), IndicesArrayIndex = w.IntArray(lists) });

            using var package = new BinaryPackage(new MemoryStream(w.ToArray()));
            var scene = package.ReadResource<SceneV3Resource>("scenes/main");

            Assert.Equal(new[] { 1, 0 }, new[] { scene.NodesIndices[0], scene.NodesIndices[1] });
            var container = Assert.IsType<ContainerResource>(scene.Nodes[0]);
            Assert.Equal(1, container.Children[0]);
            Assert.Equal(new object[] { "hello", 0.5f }, container.PropertiesValue);
            Assert.Equal(NodeTypeResource.NodeTypesCount + 2, scene.Nodes[1].NodeType.Type);
            var discrete = Assert.IsType<DiscreteActionResource>(scene.Actions[0]);
            Assert.Equal((0.5f, 250), ((float)discrete.Value, discrete.Duration));
            Assert.Equal(ActionResource.SequenceAction, scene.Actions[1].ActionType);
            // The samplers slot still holds the empty array it was filled with above.
            Assert.Equal(0, scene.SamplerIndices.Length);
        }

        [Fact]
        public void PackageMeshFramesAndParticleLayersFollowTheirIndexArrays()
        {
            var w = new PackageWriter();
            // Vertices 0 to 2, each with a position and a texture coordinate.
            w.Add(SectionFetcher.MeshVertexSection, new VertexPosition2DTexture(new Vector2D(0, 0), new Vector2D(0, 0)));
            w.Add(SectionFetcher.MeshVertexSection, new VertexPosition2DTexture(new Vector2D(4, 0), new Vector2D(1, 0)));
            w.Add(SectionFetcher.MeshVertexSection, new VertexPosition2DTexture(new Vector2D(0, 4), new Vector2D(0, 1)));
            // Vector2D records 0 to 3 are (i, 10 i): (0, 0), (1, 10), (2, 20) and (3, 30).
            for (int i = 0; i < 4; i++)
                w.Add(SectionFetcher.Vector2DSection, new Vector2D(i, 10 * i));
            w.Add(SectionFetcher.MeshSection, new MeshData
            {
                NameIndex = w.String("meshes/flag"),
                TextureNameIndex = w.String("meshes/flag.png"),
                PrimitiveType = (int)PrimitiveType.TriangleList,
                IndicesIndex = w.IntArray(2, 1, 0),
                VertexIndicesIndex = w.IntArray(2, 1, 0),
                PositionFramesIndicesIndex = w.IntArray((int)w.IntArray(0, 1, 2), (int)w.IntArray(3, 2, 1)),
                UvFramesIndicesIndex = w.IntArray(),
            });
            w.Add(SectionFetcher.ParticleKeyFrame2Section, new KeyFrame2 { StartTimePercent = 0 });
            w.Add(SectionFetcher.ParticleKeyFrame2Section, new KeyFrame2 { StartTimePercent = 1 });
            // A name index of -1 marks an absent name, and the test expects ColorMaskName to come
            // back null.
            w.Add(SectionFetcher.ParticleEmitter2Section, new EmitterData2 { ParticleLimit = 50, SpriteNameIndex = (int)w.String("fx/spark"), ColorMaskNameIndex = -1, TurbulenceMapNameIndex = -1, TurbulenceAreaIndex = -1 });
            // The key frames are listed in reverse, so the layer's first key frame has
            // StartTimePercent 1.
            w.Add(SectionFetcher.ParticleLayer2Section, new ParticleLayerData2 { EmitterIndex = 0, Capacity = 64, KeyFramesIndicesIndex = (int)w.IntArray(1, 0), IndicesArrayIndex = w.IntArray() });
            w.Add(SectionFetcher.ParticlesSection, new ParticlesData { NameIndex = w.String("fx/sparks"), LayersIndicesIndex = w.IntArray(0) });

            using var package = new BinaryPackage(new MemoryStream(w.ToArray()));

            // The ushort type argument makes the reader return the indices as 16-bit values.
            var textured = package.ReadResource<TexturedMeshResource<ushort, VertexPosition2DTexture>>("meshes/flag");
            Assert.Equal("meshes/flag.png", textured.TextureName);
            Assert.Equal(new ushort[] { 2, 1, 0 }, textured.Mesh.Primitive.Indices);
            Assert.Equal(new Vector2D(0, 4), textured.Mesh.Primitive.Vertices[0].Position);
            Assert.Equal(new[] { new Vector2D(3, 30), new Vector2D(2, 20), new Vector2D(1, 10) }, textured.Mesh.PositionFrames[1]);

            var layer = Assert.Single(package.ReadResource<ParticlesResource>("fx/sparks").Layers);
            Assert.Equal((64u, 50), (layer.Capacity, layer.EmitterResource.ParticleLimit));
            Assert.Equal(("fx/spark", null), (layer.EmitterResource.SpriteName, layer.EmitterResource.ColorMaskName));
            Assert.Equal(new[] { 1f, 0f }, new[] { layer.KeyFrames[0].StartTimePercent, layer.KeyFrames[1].StartTimePercent });
        }

        [Fact]
        public void PackageRefusesAFileThatIsNotOne()
        {
            // Sixty-four bytes that begin with another format's four-byte signature instead of a
            // package header.
            var bytes = new byte[64];
            Encoding.ASCII.GetBytes("PK\x03\x04").CopyTo(bytes, 0);

            Assert.Throws<InvalidDataException>(() => new BinaryPackage(new MemoryStream(bytes)));
        }

        [Fact]
        public void BitmapFontTextGivesGlyphsKerningsAndTheTextureOfItsFirstPage()
        {
            // The text form of a bitmap font with one page, two glyphs and one kerning pair.
            const string fnt =
                "info face=\"Main Font\" size=32 bold=0\n" +
                "common lineHeight=36 base=29 scaleW=256 scaleH=256 pages=1\n" +
                "page id=0 file=\"main font.png\"\n" +
                "chars count=2\n" +
                "char id=65 x=10 y=20 width=18 height=22 xoffset=-1 yoffset=7 xadvance=17 page=0 chnl=15\n" +
                "char id=86 x=30 y=20 width=19 height=22 xoffset=0 yoffset=7 xadvance=18 page=0 chnl=15\n" +
                "kernings count=1\n" +
                "kerning first=65 second=86 amount=-3\n";

            var font = new DefaultResourceProvider().GetBitmapFontResource(new MemoryStream(Encoding.UTF8.GetBytes(fnt)));

            // The quoted page file name loses its quotes but keeps its space.
            Assert.Equal("main font.png", font.TextureName);
            Assert.Equal((36, 29), (font.LineHeight, font.BaseLine));
            Assert.Equal(2, font.Glyphs.Length);
            // The source rectangle comes from x, y, width and height, and the offset from xoffset
            // and yoffset.
            Assert.Equal(new Rectangle(10, 20, 18, 22), font.Glyphs[0].SourceRectangle);
            Assert.Equal(new Point(-1, 7), font.Glyphs[0].Offset);
            Assert.Equal(17, font.Glyphs[0].XAdvance);
            // Kernings use the same key as packages: 65 << 16 | 86.
            Assert.Equal(-3, font.Kernings[(65u << 16) | 86u]);
        }

        [Fact]
        public void NonTextFontIsLeftForTheNextReaderAtItsStart()
        {
            var ttf = new MemoryStream(new byte[] { 0, 1, 0, 0, 0, 12, 0x80, 0 });
            var provider = new DefaultResourceProvider();

            Assert.Null(provider.GetBitmapFontResource(ttf));
            // The refused stream is rewound to position 0, so the next reader can start from the
            // beginning.
            Assert.Equal(0, ttf.Position);
            // Text with only an info line and one char line also gives null.
            Assert.Null(provider.GetBitmapFontResource(new MemoryStream(Encoding.UTF8.GetBytes("info face=x\nchar id=1\n"))));
        }

        [Fact]
        public void SpriteSheetsAreReadInBothForms()
        {
            const string json = "{\"meta\":{\"image\":\"sheet.png\"},\"frames\":[" +
                                "{\"frame\":{\"x\":1,\"y\":2,\"w\":3,\"h\":4},\"spriteSourceSize\":{\"x\":5,\"y\":6},\"sourceSize\":{\"w\":7,\"h\":8}}]}";
            var provider = new DefaultResourceProvider();

            var fromJson = provider.GetSpriteResource(new MemoryStream(Encoding.UTF8.GetBytes(json)));

            Assert.Equal("sheet.png", fromJson.TextureName);
            Assert.Equal(new Rectangle(1, 2, 3, 4), fromJson.Frames[0].SourceRectangle);
            // The JSON has no nine-patch data, and NinePatch comes back as (0, 0, -1, -1).
            Assert.Equal(new Rectangle(0, 0, -1, -1), fromJson.Frames[0].NinePatch);

            var binary = new MemoryStream();
            var w = new BinaryWriter(binary);
            // The binary form is an 8-byte ASCII tag, a short name length of 9 and the 9 bytes of
            // sheet.png, then a short frame count of 1. The short 36 that follows matches the 36
            // bytes written for the frame after it: eight ints, two bytes and a short.
            w.Write(Encoding.ASCII.GetBytes("BINFSPRF"));
            w.Write((short)9);
            w.Write(Encoding.UTF8.GetBytes("sheet.png"));
            w.Write((short)1);
            w.Write((short)36);
            // Of these ints, 1 to 4 are expected back as the source rectangle and 7 and 8 as the
            // dimension.
            foreach (var v in new[] { 1, 2, 3, 4, 5, 6, 7, 8 })
                w.Write(v);
            w.Write((byte)0);
            w.Write((byte)0);
            w.Write((short)0);
            binary.Position = 0;

            var fromBinary = provider.GetSpriteResource(binary);

            Assert.Equal("sheet.png", fromBinary.TextureName);
            Assert.Equal(new Rectangle(1, 2, 3, 4), fromBinary.Frames[0].SourceRectangle);
            Assert.Equal(new Size(7, 8), fromBinary.Frames[0].Dimension);
        }

        [Fact]
        public void ParticleEmitterFileNamesItsElementsWithALowerCaseInitial()
        {
            Evtero.Internal.NativeBindings.NativeInitializer.Initialize();
            // Scalar elements that each carry a value attribute, all named with a lower-case
            // initial.
            var names = new[]
            {
                "speed", "speedVariance", "particleLifeSpan", "particleLifespanVariance", "angle", "angleVariance", "radialAcceleration",
                "tangentialAcceleration", "radialAccelVariance", "tangentialAccelVariance", "maxParticles", "startParticleSize",
                "startParticleSizeVariance", "finishParticleSize", "finishParticleSizeVariance", "duration", "blendFuncSource",
                "blendFuncDestination", "rotationStart", "rotationStartVariance", "rotationEnd", "rotationEndVariance"
            };
            var text = "<particleEmitterConfig><texture name=\"spark.png\"/>"
                + string.Concat(new[] { "sourcePosition", "sourcePositionVariance", "gravity" }.Select(name => $"<{name} x=\"0\" y=\"0\"/>"))
                + string.Concat(new[] { "startColor", "startColorVariance", "finishColor", "finishColorVariance" }.Select(name => $"<{name} red=\"1\" green=\"1\" blue=\"1\" alpha=\"1\"/>"))
                + string.Concat(names.Select(name => $"<{name} value=\"{(name == "finishParticleSizeVariance" ? 3 : 1)}\"/>")) + "</particleEmitterConfig>";

            var resource = new Evtero.Content.V1.PexParticleProvider(new MemoryStream(Encoding.UTF8.GetBytes(text))).GetParticleResource();

            // Only finishParticleSizeVariance holds 3, so reading 3 shows that element was found
            // under its lower-case name.
            Assert.Equal(3f, resource.FinishParticleSizeVariance);
        }

        [Fact]
        public void JsonReaderGivesTheShapesTheDeserializerTakes()
        {
            // JsonReader returns Dictionary<string, object> for objects and object[] for arrays.
            var root = (Dictionary<string, object>)new JsonReader().Read(new StringReader(
                "{ \"i\": -12, \"big\": 3000000000, \"f\": 1.5e1, \"s\": \"a\\\"b\\u00e9\\n\", \"t\": true, \"n\": null, \"a\": [1, [], {}] }"));

            // -12 fits an int, while 3000000000 is past the int range and comes back as a long.
            // The exponent form 1.5e1 comes back as the decimal 15.
            Assert.Equal(-12, root["i"]);
            Assert.Equal(3000000000L, root["big"]);
            Assert.Equal(15m, root["f"]);
            Assert.Equal("a\"b\u00e9\n", root["s"]);
            Assert.Equal(true, root["t"]);
            Assert.Null(root["n"]);
            var a = (object[])root["a"];
            Assert.Equal(1, a[0]);
            Assert.Empty((object[])a[1]);
            Assert.Empty((Dictionary<string, object>)a[2]);
        }

        /// <summary>
        /// Each input breaks the grammar once: a missing colon, an unclosed array, a misspelled
        /// literal, an unterminated string, and a second value after a complete one.
        /// </summary>
        [Theory]
        [InlineData("{\"a\" 1}")]
        [InlineData("[1, 2")]
        [InlineData("{\"a\": tru}")]
        [InlineData("\"open")]
        [InlineData("1 2")]
        public void JsonReaderRefusesBrokenText(string text)
        {
            Assert.Throws<FormatException>(() => new JsonReader().Read(new StringReader(text)));
        }
    }
}
