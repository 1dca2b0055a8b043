/*
 * Models share a FrameId; CopyFrom copies each src element into dest at the same index, so dest
 * must be at least as long as src.
 */
using Evtero.Graphics;

namespace Evtero.Models
{
    public abstract class AbstractModel
    {
        public uint FrameId;
    }

    public static class ArrayExtension
    {
        public static void CopyFrom(this AbstractModel[] dest, AbstractModel[] src)
        {
            for (int i = 0; i < src.Length; i++)
            {
                dest[i] = src[i];
            }
        }
    }
}
