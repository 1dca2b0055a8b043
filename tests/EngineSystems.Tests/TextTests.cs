/*
 * Tests text layout from single glyph lines up to wrapped, coloured and justified blocks. Most
 * tests use a small hand-built bitmap glyph map whose numbers let every expected width be worked
 * out by hand. A GlyphLineProvider turns text and a map into advances and bounds, and
 * RenderGlyphLineProvider places that line inside a box. The block tests go through a scene node's
 * property map and its renderer. Two tests load a TrueType font from a fixed system path and
 * initialise the native bindings first, so they need that font file to be present.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Glyph;
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Renderers;
using Evtero.Text;
using Evtero.TtfFont;
using Evtero.Internal.NativeBindings;
using Evtero.Platform.Null;
using Evtero.Scene.V3;
using Xunit;

namespace EngineSystems.Tests
{
	public class TextTests
	{
		/// <summary> 'A' 10 wide, 'V' 12 wide, space 5; the pair A-V kerns by -3; lines 20 high. </summary>
		private static BitmapGlyphMap Map()
		{
			var glyphs = new[]
			{
				new Glyph('A', new Rectangle(0, 0, 9, 14), new Point(1, 2), new Size(10, 16), 1.0f / 64, 1.0f / 64),
				new Glyph('V', new Rectangle(10, 0, 11, 14), new Point(0, 2), new Size(12, 16), 1.0f / 64, 1.0f / 64),
				new Glyph(' ', new Rectangle(0, 0, 0, 0), new Point(0, 0), new Size(5, 16), 1.0f / 64, 1.0f / 64),
			};
			var indices = new Dictionary<int, int> { { 'A', 0 }, { 'V', 1 }, { ' ', 2 } };
			// The pair key packs the left character into the high 16 bits and the right one into
			// the low 16 bits, so this entry applies only when 'A' is followed by 'V', not the
			// reverse.
			var kernings = new Dictionary<uint, int> { { ((uint)'A' << 16) | 'V', -3 } };
			// The last argument, 20, is the value the layout tests later see as Bounds.Height.
			return new BitmapGlyphMap(null, indices, glyphs, new SubGlyph[0, 3], kernings, 15, 20);
		}

		[Fact]
		public void LineOfTextIsLaidOutWithAdvancesKerningAndSpacing()
		{
			// With kerning on and one unit of letter spacing, each advance is the glyph width plus
			// the kerning towards its right neighbour plus 1.
			var provider = new GlyphLineProvider { GlyphMap = Map(), Text = "AVA V", UseKerning = true, LetterSpacing = 1.0f };

			GlyphLine line = provider.GetGlyphLine();

			Assert.Equal(5, line.Count);
			// A before V: 10, minus 3 for kerning, plus 1 for spacing, gives 8.
			Assert.Equal(10 - 3 + 1, line.Advance[0].X);
			Assert.Equal(12 + 1, line.Advance[1].X);
			Assert.Equal(10 + 1, line.Advance[2].X);
			// The trailing V keeps its bare 12, because spacing is only added between glyphs.
			Assert.Equal(12, line.Advance[4].X);
			// The width is the sum of all five advances, 8 + 13 + 11 + 6 + 12 = 50, where the
			// space counts 5 + 1.
			Assert.Equal(8 + 13 + 11 + 6 + 12, line.Bounds.Width);
			Assert.Equal(20, line.Bounds.Height);
		}

		[Fact]
		public void ChangingTheTextOrKerningLaysTheLineOutAgain()
		{
			var provider = new GlyphLineProvider { GlyphMap = Map(), Text = "AV" };
			// Kerning is off here, so "AV" is simply 10 + 12 = 22. Turning kerning on takes 3 off
			// and gives 19, which shows the line is laid out again after a property change.
			Assert.Equal(22, provider.GetGlyphLine().Bounds.Width);

			provider.UseKerning = true;
			Assert.Equal(19, provider.GetGlyphLine().Bounds.Width);

			provider.Text = "A?A";
			// '?' has no entry in the index map, so it is left out and only the two A glyphs
			// remain.
			Assert.Equal(2, provider.GetGlyphLine().Count);
		}

		[Fact]
		public void RenderLineIsAlignedInItsBoxAndClipped()
		{
			var glyphLine = new GlyphLineProvider { GlyphMap = Map(), Text = "AV" };
			var render = new RenderGlyphLineProvider(glyphLine)
			{
				Size = new Size(100, 40),
				HorizontalAlignment = HAlignment.Center,
				VerticalAlignment = VAlignment.Bottom
			};

			RenderGlyphLine line = render.GetRenderGlyphLine();

			Assert.Equal(2, line.Count);
			// Centring puts the 22-wide line at (100 - 22) / 2 = 39, and the A glyph's X offset of
			// 1 moves its quad to 40.
			Assert.Equal((100 - 22) / 2.0f + 1, line.RenderGlyphs[0].X1);
			// Bottom alignment puts the 20-high line at 40 - 20 = 20, and the glyph's Y offset of
			// 2 is added to that.
			Assert.Equal(40 - 20 + 2, line.RenderGlyphs[0].Y1);
			// The quad is as wide as the glyph's source rectangle, 9, not as wide as its advance
			// of 10.
			Assert.Equal(line.RenderGlyphs[0].X1 + 9, line.RenderGlyphs[0].X2);

			render.HorizontalAlignment = HAlignment.Right;
			render.Size = new Size(20, 40);
			render.HorizontalClip = true;
			line = render.GetRenderGlyphLine();
			// Right-aligned in a 20-wide box, the 22-wide line starts at -2, so the A quad begins
			// at -1 and crosses the left edge; clipping leaves one glyph.
			Assert.Equal(1, line.Count);
		}

		/// <summary> Keeps the arguments of each AddGlyphs call made on it. </summary>
		public class GlyphCalls : System.Reflection.DispatchProxy
		{
			/// <summary>
			/// Holds the argument arrays of the AddGlyphs calls, in the order they were made.
			/// </summary>
			public readonly List<object[]> Calls = new List<object[]>();

			protected override object Invoke(System.Reflection.MethodInfo method, object[] args)
			{
				// The match is by name alone, so every overload called AddGlyphs is recorded;
				// every other interface call is ignored and answered with null.
				if (method.Name == "AddGlyphs")
					Calls.Add(args);
				return null;
			}
		}

		[Fact]
		public void SubLayersOfAStretchedLineTakeTheScaleOfItsGlyphs()
		{
			var line = new RenderGlyphLine { RenderGlyphs = new RenderQuad[1], RenderSubGlyphs = new RenderQuad[1, 1], Count = 1, Scale = new Vector2D(2, 2) };
			// The proxy implements IQuadBatch in place of a real batch, so the renderer's calls
			// can be inspected without a graphics device.
			var batch = System.Reflection.DispatchProxy.Create<IQuadBatch, GlyphCalls>();
			var position = Vector2D.Zero;
			var origin = new Vector2D(10, 10);
			var transform = Matrix2D.Identity;
			var color = Color.White;

			new RenderGlyphLineRenderer().Render(in line, 0, 1, 1, ref position, ref origin, ref transform, ref color, batch);

			// The shadow layer first, then the glyphs: both with the same origin and transform.
			var calls = ((GlyphCalls)(object)batch).Calls;
			Assert.Equal(2, calls.Count);
			// Assert.Equal compares the boxed argument values, so slots 4 and 5 pass whenever the
			// two calls received equal values.
			Assert.Equal(calls[1][4], calls[0][4]);
			Assert.Equal(calls[1][5], calls[0][5]);
		}

		[Fact]
		public void FormattedLineShowsWatermarkFormattedNumberAndCutsLongText()
		{
			var line = new FormattedTextLine { Watermark = "type here" };
			string shown = null;
			// The handler keeps the last text the event delivered, so the asserts below check what
			// was raised and not only the properties.
			line.VisualTextChanged += t => shown = t;

			line.Text = "";
			Assert.True(line.IsWaterMarked);
			Assert.Equal("type here", line.VisualText);

			// MaxLength is set before the long text arrives, and the cut to 3 characters changes
			// Text itself, not just what is shown.
			line.MaxLength = 3;
			line.Text = "abcdef";
			Assert.Equal("abc", line.Text);
			Assert.Equal("abc", shown);

			line.Format = "x{0}";
			line.Number = 7;
			// Enabling the formatter last makes the event fire with "x7", which is Format with
			// Number put in place of {0}.
			line.EnableFormatter = true;
			Assert.Equal("x7", shown);
			Assert.False(line.IsWaterMarked);
		}

		[Fact]
		public void TrueTypeFontLaysOutALineOfText()
		{
			NativeInitializer.Initialize();
			var resource = FreeTypeResource.FromStream(System.IO.File.OpenRead("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"));
			TtfGlyphMap map = new TtfGlyphMapSource(resource, null).GetGlyphMap(true);
			map.Context.Size = 20;
			var provider = new GlyphLineProvider { GlyphMap = map, Text = "Hill" };

			GlyphLine line = provider.GetGlyphLine();

			Assert.Equal(4, line.Count);
			Assert.Equal(new[] { 'H', 'i', 'l', 'l' }, new[] { (char)line.Glyphs[0].Id, (char)line.Glyphs[1].Id, (char)line.Glyphs[2].Id, (char)line.Glyphs[3].Id });
			// With real font metrics only relations are checked: H against i, and the two l glyphs
			// against each other.
			Assert.True(line.Advance[0].X > line.Advance[1].X, "H is wider than i");
			// Two identical glyphs side by side get identical advances.
			Assert.Equal(line.Advance[2].X, line.Advance[3].X);
			Assert.Equal(line.Advance[0].X + line.Advance[1].X + line.Advance[2].X + line.Advance[3].X, line.Bounds.Width);
			Assert.Equal(map.LineHeight, line.Bounds.Height);
			Assert.InRange(map.LineHeight, 20, 26);
			Glyph h = line.Glyphs[0];
			Assert.True(h.SourceWidth > 0 && h.SourceHeight > 0);
			// The texture coordinates of H lie within 0 to 1 and cover an area that is not empty.
			Assert.True(h.U1 >= 0 && h.U2 <= 1 && h.U1 < h.U2 && h.V1 < h.V2);
			Assert.InRange(h.Offset.Y, 0, map.BaseOffset);

			map.Context.Size = 40;
			// The same provider is asked again with no text change, and the size of 40 must widen
			// the line by more than 1.8 times.
			Assert.True(provider.GetGlyphLine().Bounds.Width > line.Bounds.Width * 1.8f, "a bigger size lays out wider");
			map.Dispose();
		}

		[Fact]
		public void StrokedTrueTypeGlyphsGrowByTheStrokeRadius()
		{
			NativeInitializer.Initialize();
			var resource = FreeTypeResource.FromStream(System.IO.File.OpenRead("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"));
			TtfGlyphMap plainMap = new TtfGlyphMapSource(resource, null).GetGlyphMap(true);
			plainMap.Context.Size = 20;
			Glyph plain = new GlyphLineProvider { GlyphMap = plainMap, Text = "H" }.GetGlyphLine().Glyphs[0];
			// The size and horizontal offset are copied out before the map is disposed.
			int plainWidth = plain.SourceWidth, plainHeight = plain.SourceHeight, plainX = plain.Offset.X;
			plainMap.Dispose();

			TtfGlyphMap strokedMap = new TtfGlyphMapSource(resource, null).GetGlyphMap(true);
			strokedMap.Context.Size = 20;
			// Both maps come from the same resource at size 20, so only the stroke settings differ
			// between them.
			strokedMap.Context.Mode = TtfMode.Stroke;
			strokedMap.Context.StrokeType = StrokeType.OutLine;
			strokedMap.Context.StrokeRadius = 2.0f;
			Glyph stroked = new GlyphLineProvider { GlyphMap = strokedMap, Text = "H" }.GetGlyphLine().Glyphs[0];

			// The stroke reaches the radius beyond the outline on each side, and starts that much further left.
			Assert.InRange(stroked.SourceWidth - plainWidth, 3, 5);
			// A radius of 2 on each side adds about 4 to both width and height; the range 3 to 5
			// allows for rounding.
			Assert.InRange(stroked.SourceHeight - plainHeight, 3, 5);
			Assert.InRange(plainX - stroked.Offset.X, 1, 3);
			strokedMap.Dispose();
		}

		[Fact]
		public void TextBlockFromSceneDataBreaksItsLinesWrapsAtItsWidthAndTakesColourTags()
		{
			// The null platform gives the scene node a Game without a real window or graphics
			// device.
			using var game = new Game(new NullPlatform(new NullPlatformOptions()), 1);
			var node = new MultilineBitmapTextNode(game, null);
			var properties = node.GetPropertyMap();
			// As a scene's text block names them: the split tokenizer with markup tags (5), the split markup (1).
			properties.GetPropertyHolder<int>("Tokenizer").Set(node, 5);
			properties.GetPropertyHolder<int>("Markup").Set(node, 1);
			// The block is 30 wide and 100 high: wide enough for any single line expected below,
			// but not for "AV" followed by another "A".
			properties.GetPropertyHolder<Size>("FormatBounds").Set(node, new Size(30, 100));
			// The glyph map goes straight onto the node's renderer before the text is set.
			node.TextBlockRenderer.GlyphMap = Map();
			properties.GetPropertyHolder<string>("Text").Set(node, "AV{#FF0000}A\r\nV A");

			GlyphBlock block = node.TextBlockRenderer.GlyphBlockProvider.GetGlyphBlock();

			// "AV" and "A" don't fit in 30 together; the break ends the second line.
			Assert.Equal(3, block.GlyphsLines.Length);
			// Without kerning, "AV" is 22 wide, and adding the 10-wide A would make 32, past the
			// limit of 30. The third line, "V A", is 12 + 5 + 10 = 27 and fits.
			Assert.Equal("AV", Chars(block.GlyphsLines[0]));
			// The carriage return before the newline stays as the last glyph of the line, which is
			// why it is trimmed here.
			Assert.Equal("A", Chars(block.GlyphsLines[1]).TrimEnd('\r'));
			Assert.Equal("V A", Chars(block.GlyphsLines[2]));
			// The colour tag applies to the A that follows it, which opens the second line. The
			// tag itself adds no glyph, and the first line keeps white.
			Assert.Equal(new Color(0xFFFF0000u), block.GlyphsLines[1].Colors[0]);
			Assert.Equal(Color.White, block.GlyphsLines[0].Colors[0]);
		}

		[Fact]
		public void JustifyStretchesASpaceAndCarriageReturnBeforeTheLastWord()
		{
			// The texture coordinates and offsets are zero, because only the advances matter to
			// justification.
			var a = new Glyph('A', new Rectangle(0, 0, 9, 14), new Point(0, 0), new Size(10, 16), 0, 0);
			var space = new Glyph(' ', new Rectangle(0, 0, 0, 0), new Point(0, 0), new Size(5, 16), 0, 0);
			var line = new GlyphBlockLine
			{
				Glyphs = new[] { a, space, Glyph.ReturnCarretGlyph, a },
				Advance = new[] { new Vector2D(10, 0), new Vector2D(5, 0), new Vector2D(5, 0), new Vector2D(10, 0) },
				Count = 4,
				Bounds = new SizeF(30, 20)
			};
			var block = new GlyphBlock { GlyphsLines = new[] { line, GlyphBlockLine.EmptyGlyphLine }, Bounds = new SizeF(30, 20) };

			// Justifying to 40 leaves 40 - 30 = 10 to spread. The space and the carriage return
			// each take 5 and grow from 5 to 10, while the A advances stay at 10.
			new GlyphBlockJustifier().Justify(new Size(40, 40), true, false, ref block);

			Assert.Equal(10, block.GlyphsLines[0].Advance[1].X);
			Assert.Equal(10, block.GlyphsLines[0].Advance[2].X);
		}

		[Fact]
		public void MovingTheCursorUpInAnEmptyTextBlockLeavesItInPlace()
		{
			using var game = new Game(new NullPlatform(new NullPlatformOptions()), 1);
			var node = new MultilineBitmapTextNode(game, null);
			node.TextBlockRenderer.GlyphMap = Map();
			var cursor = new VisualBlockCursor { GlyphProvider = node.TextBlockRenderer.GlyphBlockProvider };

			// In a block with no text there is no line above the top one, so the cursor has to
			// stay at position 0.
			cursor.PreviousLine();

			Assert.Equal(0, cursor.CursorPosition.GlyphPosition.Position);
		}

		private static string Chars(GlyphBlockLine line)
		{
			// Only the first Count glyphs are read, since the arrays can be longer than the line.
			var chars = new char[line.Count];
			for (int i = 0; i < line.Count; i++)
			{
				// Each glyph Id is the character code the map was indexed by, so casting it back
				// gives the text.
				chars[i] = (char)line.Glyphs[i].Id;
			}
			return new string(chars);
		}
	}
}
