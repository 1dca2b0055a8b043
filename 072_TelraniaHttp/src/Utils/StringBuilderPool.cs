/*
 * Hands out and takes back StringBuilder instances from an ObjectPool. Both operations lock on the
 * pool, since the pool does no locking itself.
 */
using System.Text;

namespace Telrania.Http.Utils
{
    /// <summary>
    /// Thread safe pool of StringBuilders.
    /// </summary>
    internal static class StringBuilderPool
    {
        private const int BuilderLength = 1000;

        private static readonly ObjectPool<StringBuilder> Builders;

        static StringBuilderPool()
        {
            // An initial capacity of zero means builders are created only on demand.
            Builders = new ObjectPool<StringBuilder>(() => new StringBuilder(BuilderLength), 0);
        }

        internal static StringBuilder Get()
        {
            lock(Builders)
            {
                return Builders.TakeOne();
            }
        }

        internal static void Return(StringBuilder builder)
        {
            lock(Builders)
            {
                builder.Clear();

                // Trimming stops the pool from holding large buffers: a builder grown to 4096
                // comes back with capacity 1000.
                if(builder.Capacity > BuilderLength)
                {
                    builder.Capacity = BuilderLength;
                }

                Builders.Return(builder);
            }
        }
    }
}
