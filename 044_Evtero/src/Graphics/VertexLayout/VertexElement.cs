namespace Evtero.Graphics.VertexLayout
{
    /// <summary>
    /// One attribute of a vertex: where it lies in the vertex, its format and what it feeds.
    /// </summary>
    public struct VertexElement
    {
        public readonly int Offset;
        public readonly VertexFormat Format;
        public readonly VertexUsage Usage;
        public readonly int UsageIndex;

        public VertexElement(int offset, VertexFormat format, VertexUsage usage, int usageIndex = 0)
        {
            Offset = offset;
            Format = format;
            Usage = usage;
            UsageIndex = usageIndex;
        }
    }
}
