/*
 * Computes a scroll bar thumb whose size follows the share of content the page shows, never below
 * the minimum. A position past either end enlarges the effective content, so the thumb shrinks
 * during overscroll.
 */
using System;

namespace Evtero.Utils
{
    public class ProportionalStrategy : AbstractBarStrategy
    {
        public ProportionalStrategy() : base(BarStrategyCollection.ProportionalStrategy)
        {
        }

        public override void Calculate(ref BarParameters parameters, ref BarResult result)
        {
            var position = parameters.Position;
            var elementSize = parameters.ContentSize;

            if (position < 0)
            {
                elementSize -= (int)position;
                position = 0;
            }
            // Example: content 1000, page 100, position 950 give elementSize 1050 with position
            // 950. Position -50 also gives 1050, with position 0.
            if (position > elementSize - parameters.PageSize)
            {
                elementSize = (int)position + parameters.PageSize;
                position = elementSize - parameters.PageSize;
            }

            float invRange = 0.0f;
            if (elementSize > 0)
            {
                invRange = parameters.PageSize / (float)elementSize;
            }

            // Example: page 100 of 1000 with VirtContentSize 200 and minimum 20 gives invRange 0.1
            // and a thumb of 20.
            result.VirtPageSize = (int)Math.Max(parameters.MinDefaultVirtPageSize, (invRange * parameters.VirtContentSize));
            // The track range is what the new thumb size leaves of the track.
            float maxScrollRange = parameters.VirtContentSize - result.VirtPageSize;
            float range = elementSize - parameters.PageSize;
            if (range <= 0)
            {
                range = 0.0f;
            }
            else
            {
                range = maxScrollRange / range;
            }

            result.VirtPos = position * range;
        }
    }
}
