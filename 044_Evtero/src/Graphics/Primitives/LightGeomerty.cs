namespace Evtero.Graphics.Primitives
{
    /// <summary>
    /// Splits a ray budget between horizontal and vertical edges in proportion to the width and
    /// height of the occlusion map.
    /// </summary>
    public class LightGeomerty
    {
        public readonly Size LightMapSize;
        public readonly int HorizontalRaysCount;
        public readonly int VerticalRaysCount;
        public readonly int TotalRaysCount;
        public readonly int RayLength;

        public LightGeomerty(Size occlusionMapSize, Size lightMapSize, int raysCount, int rayDepth)
        {
            LightMapSize = lightMapSize;

            // Four rays are kept for the corners; the rest are halved because each count is used
            // on two opposite edges.
            var raysCount2D = (raysCount - 4) / 2;

            // Example: 800x600 with 104 rays gives 50 per pair, 800*50/1400 = 28 horizontal and 22
            // vertical, total 104.
            HorizontalRaysCount = occlusionMapSize.Width * raysCount2D /
                (occlusionMapSize.Width + occlusionMapSize.Height);

            VerticalRaysCount = raysCount2D - HorizontalRaysCount;

            // Integer division can make this smaller than the requested raysCount when it is odd.
            TotalRaysCount = (HorizontalRaysCount + VerticalRaysCount) * 2 + 4;

            RayLength = rayDepth;
        }
    }
}
