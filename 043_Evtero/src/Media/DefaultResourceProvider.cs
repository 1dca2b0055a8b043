/*
 * Turns raw streams into the engine's font, sprite and polyline resources. The bitmap font reader
 * peeks at the first bytes and rewinds, then reads line by line: ParseLine splits each line into a
 * tag and key=value pairs, and GetInt reads the numbers, falling back to zero. Sprites are tried
 * in the binary form first and read as JSON otherwise, while polylines are always read as JSON.
 * Each call works only from the stream it is given and keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Evtero.Json;
using Evtero.Polyline;
using Evtero.Resource.BitmapFont;
using Evtero.Resource.Polyline;
using Evtero.Resource.Sprite;

namespace Evtero.Media
{
    /// <summary>
    /// Reads the engine's own resource files: bitmap fonts in the text form of the BMFont format
    /// ("info", "common", "page", "char" and "kerning" lines), sprite sheets in their binary form
    /// or as JSON, and polyline sheets as JSON. The streams are left open.
    /// </summary>
    public class DefaultResourceProvider : IResourceProvider
    {
        /// <summary>
        /// Null when the stream is not a text bitmap font (a TrueType file, say), so the glyph map
        /// reader can try the next format.
        /// </summary>
        public BitmapFontResource GetBitmapFontResource(Stream stream)
        {
            // Peeks at up to five bytes, enough for "info " or the first five letters of "common".
            // The relative seek back puts the stream where it was, so the stream must be seekable.
            var start = new byte[5];
            int read = stream.Read(start, 0, start.Length);
            stream.Seek(-read, SeekOrigin.Current);
            var head = Encoding.ASCII.GetString(start, 0, read);
            // A stream shorter than five bytes gives a shorter head and is turned away here,
            // before any line is read.
            if (head != "info " && head != "commo")
                return null;

            var resource = new BitmapFontResource { Kernings = new Dictionary<uint, int>() };
            var glyphs = new List<GlyphResource>();
            bool common = false;
            // The last argument leaves the stream open when the reader is disposed. Byte order
            // marks are not detected, so the text is always decoded as UTF-8.
            using (var reader = new StreamReader(stream, Encoding.UTF8, false, 1024, true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // A blank line gives an empty tag, and "info" lines are passed over, since the
                    // switch acts only on the four tags below.
                    var tag = ParseLine(line, out var values);
                    switch (tag)
                    {
                        case "common":
                            common = true;
                            // A missing key reads as zero, so a common line without lineHeight
                            // still marks the font as having one.
                            resource.LineHeight = GetInt(values, "lineHeight");
                            resource.BaseLine = GetInt(values, "base");
                            break;
                        case "page":
                            // One texture a font: the first page names it.
                            if (resource.TextureName == null && values.TryGetValue("file", out var file))
                                resource.TextureName = file;
                            break;
                        case "char":
                            glyphs.Add(new GlyphResource
                            {
                                Id = GetInt(values, "id"),
                                SourceRectangle = new Rectangle(GetInt(values, "x"), GetInt(values, "y"),
                                    GetInt(values, "width"), GetInt(values, "height")),
                                Offset = new Point(GetInt(values, "xoffset"), GetInt(values, "yoffset")),
                                XAdvance = GetInt(values, "xadvance"),
                            });
                            break;
                        case "kerning":
                            // Packs the pair into one key: first=65 and second=86 give (65 << 16)
                            // | 86 = 4259926. A repeated pair overwrites the earlier amount.
                            var key = (uint)((GetInt(values, "first") << 16) | GetInt(values, "second"));
                            resource.Kernings[key] = GetInt(values, "amount");
                            break;
                    }
                }
            }
            // Both a common line and a page file are required. Unlike the early return above, this
            // return comes after the reader has consumed the stream.
            if (!common || resource.TextureName == null)
                return null;

            resource.Glyphs = glyphs.ToArray();
            // The text form carries no sub-glyph layers, so the table is an empty 0×0 array rather
            // than null.
            resource.SubGlyphs = new SubGlyphResource[0, 0];
            return resource;
        }

        public SpriteResource GetSpriteResource(Stream stream)
        {
            // Whatever the check read, both branches restart from offset zero, so the resource
            // must begin at the start of the stream.
            if (SpriteBinaryProvider.IsCompatible(stream))
            {
                stream.Seek(0, SeekOrigin.Begin);
                return SpriteBinaryProvider.GetSpriteResource(stream);
            }
            stream.Seek(0, SeekOrigin.Begin);
            return SpriteFramesJsonProvider.GetSpriteResource(new JsonReader().Read(stream) as Dictionary<string, object>);
        }

        public PolylineSheet GetPolylineSheet(Stream stream)
        {
            // Reads from the stream's current position, without rewinding.
            return PolylineSheetJsonProvider.GetPolylineSheet(new JsonReader().Read(stream) as Dictionary<string, object>);
        }

        /// <summary>
        /// The line's tag, and its key=value pairs; quoted values keep their spaces.
        /// </summary>
        private static string ParseLine(string line, out Dictionary<string, string> values)
        {
            // Keys are compared ordinally, so lookups such as "lineHeight" must match case
            // exactly.
            values = new Dictionary<string, string>(StringComparer.Ordinal);
            int i = 0;
            SkipSpaces(line, ref i);
            int tagStart = i;
            while (i < line.Length && line[i] != ' ')
                i++;
            var tag = line.Substring(tagStart, i - tagStart);
            while (true)
            {
                SkipSpaces(line, ref i);
                if (i >= line.Length)
                    return tag;
                int keyStart = i;
                while (i < line.Length && line[i] != '=' && line[i] != ' ')
                    i++;
                var key = line.Substring(keyStart, i - keyStart);
                // A word with no '=' is skipped; the next pass starts at the space after it.
                if (i >= line.Length || line[i] != '=')
                    continue;
                i++;
                string value;
                if (i < line.Length && line[i] == '"')
                {
                    int end = line.IndexOf('"', i + 1);
                    // An unclosed quote takes the rest of the line. The index then lands one past
                    // the end, and the next length check ends the loop.
                    if (end < 0)
                        end = line.Length;
                    value = line.Substring(i + 1, end - i - 1);
                    i = end + 1;
                }
                else
                {
                    int valueStart = i;
                    while (i < line.Length && line[i] != ' ')
                        i++;
                    value = line.Substring(valueStart, i - valueStart);
                }
                // A repeated key keeps its last value.
                values[key] = value;
            }
        }

        private static void SkipSpaces(string line, ref int i)
        {
            while (i < line.Length && (line[i] == ' ' || line[i] == '\t'))
                i++;
        }

        private static int GetInt(Dictionary<string, string> values, string key)
        {
            // Missing or unparsable text gives 0. Only a leading sign is allowed, so "-2" reads as
            // -2, but " 2" and "1.5" give 0.
            return values.TryGetValue(key, out var text)
                && int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var value)
                ? value : 0;
        }
    }
}
