/*
 * Computes a scroll bar thumb that always keeps the minimum default size and maps the content
 * position linearly onto the rest of the track.
 */
namespace Evtero.Utils
{
    public class FixedStrategy : AbstractBarStrategy
    {
        public FixedStrategy()
            : base(BarStrategyCollection.FixedStrategy)
        {
        }

        public override void Calculate(ref BarParameters parameters, ref BarResult result)
        {
            float virtRange = parameters.VirtContentSize - parameters.MinDefaultVirtPageSize;
            float range = parameters.ContentSize - parameters.PageSize;
            if (virtRange < 0) virtRange = 0;
            if (range <= 0)
            {
                range = 0.0f;
            }
            else
            {
                // Example: VirtContentSize 200 and thumb 20 give virtRange 180. ContentSize 1000
                // and PageSize 100 give range 900 and a ratio of 0.2, so position 450 gives
                // VirtPos 90, clamped to 0..180.
                range = virtRange / range;
            }
            result.VirtPos = MathHelper.Clamp(parameters.Position * range, 0f, virtRange);
            result.VirtPageSize = parameters.MinDefaultVirtPageSize;
        }
    }
}
