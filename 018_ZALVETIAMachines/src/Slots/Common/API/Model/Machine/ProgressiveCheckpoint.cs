using System;
using System.Globalization;

namespace Slots.Common.API.Model.Machine
{
    /// <summary>A point a progressive reached in a spin: what it wins, the value and the reel cell it stands on.</summary>
    public class ProgressiveCheckpoint
    {
        public string winType;
        public object value;
        public int coordinate;

        /// <summary>The average bet the checkpoint's prize multiplies (164's domino prizes).</summary>
        public double averageBet;

        public double ValueAsDouble()
        {
            return value == null ? 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }
}
