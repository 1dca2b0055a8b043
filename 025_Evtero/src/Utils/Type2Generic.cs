/*
 * Turns a runtime Type into a generic call. Only types[0] is checked: when it exactly equals one
 * of the eight listed types, functions.Function<T>(context) runs with that T. An empty array calls
 * the non-generic Function instead, any other type throws NotSupportedException, and later array
 * elements are ignored.
 */
using System;

namespace Evtero.Utils
{
    public static class Type2Generic
    {
        public static TResult Process<TContext, TResult>(Type[] types, TContext context, IGenericFunctions<TContext, TResult> functions)
        {
            if (types.Length == 0) return functions.Function(context);

            var type0 = types[0];

            if (type0 == typeof(bool)) return functions.Function<bool>(context);
            if (type0 == typeof(int)) return functions.Function<int>(context);
            if (type0 == typeof(float)) return functions.Function<float>(context);
            if (type0 == typeof(Color)) return functions.Function<Color>(context);
            if (type0 == typeof(Vector2D)) return functions.Function<Vector2D>(context);
            if (type0 == typeof(Size)) return functions.Function<Size>(context);
            if (type0 == typeof(Rectangle)) return functions.Function<Rectangle>(context);
            if (type0 == typeof(string)) return functions.Function<string>(context);

            throw new NotSupportedException();

        }
    }
}
