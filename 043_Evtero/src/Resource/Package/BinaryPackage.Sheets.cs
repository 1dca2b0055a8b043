using Evtero.Polyline;
using Evtero.Resource.Texture;

namespace Evtero.Resource.Package
{
    /// <summary>
    /// Polyline and texture sheets of a package. A PolylineData record lists its lines, each line an
    /// int array of (position, colour) pairs: indices in the vector and colour sections. A texture
    /// sheet's record is the index of an int array: its name, then for each frame the name of its
    /// texture and its source rectangle (an index in the rectangle section).
    /// </summary>
    public unsafe partial class BinaryPackage
    {
        private PolylineSheet ReadPolylineSheet(int index)
        {
            var data = Section<PolylineData>(SectionFetcher.PolylineSection)[index];
            var lineIndices = GetIntArray(data.LinesIndicesIndex);
            var vectors = Section<Vector2D>(SectionFetcher.Vector2DSection);
            var colors = Section<ColorF>(SectionFetcher.ColorFSection);
            var lines = new PolylinePoints[lineIndices.Length];
            for (int l = 0; l < lines.Length; l++)
            {
                var pairs = GetIntArray((uint)lineIndices[l]);
                var points = new PolylinePoint[pairs.Length / 2];
                for (int i = 0; i < points.Length; i++)
                    points[i] = new PolylinePoint(vectors[pairs[2 * i]], colors[pairs[2 * i + 1]].ToColor());
                lines[l] = new PolylinePoints(points);
            }
            return new PolylineSheet(lines);
        }

        private TextureSheetResource ReadTextureSheet(int index)
        {
            var values = GetIntArray(Section<uint>(SectionFetcher.TextureSheetSection)[index]);
            var rectangles = Section<Rectangle>(SectionFetcher.RectangleSection);
            var frames = new TextureFrameResource[(values.Length - 1) / 2];
            for (int i = 0; i < frames.Length; i++)
                frames[i] = new TextureFrameResource { TextureName = _strings[values[1 + 2 * i]], SourceFrame = rectangles[values[2 + 2 * i]] };
            return new TextureSheetResource(frames);
        }
    }
}
