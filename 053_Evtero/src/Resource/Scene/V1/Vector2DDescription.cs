/*
 * Float x and y pair read from the keys x and y, used for positions, scales, origins and skews.
 */
using Evtero.Json.Legacy;

namespace Evtero.Resource.Scene.V1

{
    public class Vector2DDescription
    {
        [JSONValue(Name = "x")]
        public float X;

        [JSONValue(Name = "y")]
        public float Y;

        /// <summary>
        /// Leaves both values at 0; scales use the two-argument constructor to start at 1,1.
        /// </summary>
        public Vector2DDescription()
        {
        }

        public Vector2DDescription(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
