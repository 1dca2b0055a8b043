// Stands in for the XLog logging library: a fixed set of reusable StringBuilders; when all are taken, a new one is lent.
using System.Text;

namespace XLog.Formatters
{
    public static class FixedStringBuilderPool
    {
        private const int Size = 8;
        private static readonly StringBuilder[] Builders = new StringBuilder[Size];
        private static readonly bool[] Taken = new bool[Size];

        /// <summary>Lends a cleared builder; poolIndex is -1 when it comes from outside the pool.</summary>
        public static StringBuilder Get(out int poolIndex)
        {
            lock (Builders)
            {
                for (int i = 0; i < Size; i++)
                {
                    if (!Taken[i])
                    {
                        Taken[i] = true;
                        poolIndex = i;
                        return Builders[i] ??= new StringBuilder();
                    }
                }
            }

            poolIndex = -1;
            return new StringBuilder();
        }

        public static void Return(int poolIndex, StringBuilder sb)
        {
            if (poolIndex < 0 || poolIndex >= Size)
            {
                return;
            }

            sb.Clear();
            lock (Builders)
            {
                Taken[poolIndex] = false;
            }
        }
    }
}
