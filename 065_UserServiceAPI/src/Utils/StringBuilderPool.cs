/*
 * Shared, lock-guarded pool of StringBuilders, each created with a capacity of 1000; builders are
 * cleared and trimmed back to that capacity before they are reused.
 */
using System.Text;

namespace UserService.API.Utils
{
    public static class StringBuilderPool
    {
        private const int BuilderLength = 1000;
        private static readonly ObjectPool<StringBuilder> Builders;

        static StringBuilderPool()
        {
            // Starts empty, so builders are created only on demand when the pool has none to hand
            // out.
            Builders = new ObjectPool<StringBuilder>(() => new StringBuilder(BuilderLength), 0);
        }

        public static StringBuilder Get()
        {
            // ObjectPool's queue has no synchronization of its own, so both Get and Return lock on
            // the same instance.
            lock (Builders)
            {
                return Builders.TakeOne();
            }
        }

        public static void Return(StringBuilder builder)
        {
            lock (Builders)
            {
                builder.Clear();
                // Clear has already set Length to 0, so lowering Capacity cannot fall below
                // Length, and large buffers are not kept in the pool.
                if (builder.Capacity > BuilderLength)
                {
                    builder.Capacity = BuilderLength;
                }
                Builders.Return(builder);
            }
        }
    }
}
