/*
 * Converts a JSON dictionary into a PolylineSheet. The dictionary is first deserialized into
 * PolylineSheetDescription, then each line and each of its points is copied, in order, into
 * PolylinePoints and PolylinePoint values. Integer coordinates become float positions and byte
 * channels become a Color.
 */
using System.Collections.Generic;
using Evtero.Json;
using Evtero.Polyline;

namespace Evtero.Resource.Polyline
{
    public static class PolylineSheetJsonProvider
    {
        private static PolylinePoints[] PolylineDataArrayFromDescription(PolylineDataDescription[] descs)
        {
            // Lines must not be null, since Length would throw; an empty array gives an empty
            // result.
            int count = descs.Length;
            PolylinePoints[] result = new PolylinePoints[count];

            for (int i = 0; i < count; i++)
            {
                result[i] = DataFromDescription(descs[i]);
            }

            return result;
        }
        private static PolylinePoints DataFromDescription(PolylineDataDescription desc)
        {
            int count = desc.Points.Length;
            PolylinePoint[] result = new PolylinePoint[count];

            for (int i = 0; i < count; i++)
            {
                result[i] = DataItemFromDescription(desc.Points[i]);
            }

            return new PolylinePoints(result);
        }

        private static PolylinePoint DataItemFromDescription(PolylineItemDescription desc)
        {
            // Example: point (3, 7) becomes Vector2D(3f, 7f).
            Vector2D pos = new Vector2D((float)desc.Point.X, (float)desc.Point.Y);
            Color c = new Color(desc.Color.R, desc.Color.G, desc.Color.B, desc.Color.A);

            return new PolylinePoint(pos, c);
        }

        public static PolylineSheet GetPolylineSheet(Dictionary<string, object> dict)
        {
            // A null dictionary gives null instead of an exception.
            if (dict != null)
            {
                PolylineSheetDescription desc = JsonDeserializer.Deserialize<PolylineSheetDescription>(dict);

                return new PolylineSheet(PolylineDataArrayFromDescription(desc.Lines));
            }

            return null;
        }
    }
}
