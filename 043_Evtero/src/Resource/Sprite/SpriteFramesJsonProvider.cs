/*
 * Builds a SpriteResource from a JSON dictionary. It deserializes the dictionary as
 * SpriteFramesDescription, takes the texture name from the meta block, and copies every frame
 * field by field into Rectangle, Point and Size values, keeping frame order. A null dictionary
 * returns null.
 */
using System.Collections.Generic;
using Evtero.Json;

namespace Evtero.Resource.Sprite
{
    public static class SpriteFramesJsonProvider
    {
        public static SpriteResource GetSpriteResource(Dictionary<string, object> dict)
        {
            if (dict != null)
            {
                var desc = JsonDeserializer.Deserialize<SpriteFramesDescription>(dict);

                string textureName = desc.MetaInfo.TextureName;
                SpriteFrameDescription[] frames = desc.SpriteFrames;
                // Frames is required in the JSON; if it were null here, Length would throw.
                int count = frames.Length;
                SpriteFrameResource[] result = new SpriteFrameResource[count];

                for (int i = 0; i < count; i++)
                {
                    SpriteFrameDescription frame = frames[i];
                    // Nine-patch is copied unchanged, so a frame without "ninePatch" keeps the -1
                    // width and height from SpriteFrameDescription, as long as the deserializer
                    // did not overwrite them.
                    SpriteFrameResource res = new SpriteFrameResource()
                    {
                        SourceRectangle = new Rectangle( 
                            frame.SourceRectangle.X, 
                            frame.SourceRectangle.Y,
                            frame.SourceRectangle.Width, 
                            frame.SourceRectangle.Height),

                        Offset = new Point(
                            frame.Offset.X, 
                            frame.Offset.Y),

                        Dimension = new Size(
                            frame.Dimension.Width, 
                            frame.Dimension.Height),

                        NinePatch = new Rectangle(
                            frame.NinePatch.X,
                            frame.NinePatch.Y,
                            frame.NinePatch.Width,
                            frame.NinePatch.Height),
                    };

                    result[i] = res;
                }

                return new SpriteResource(textureName, result);
            }

            return null;
        }
    }
}
