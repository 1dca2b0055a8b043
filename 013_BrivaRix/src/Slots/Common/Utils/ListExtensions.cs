using System;
using System.Collections.Generic;

namespace Slots.Common.Utils
{
    public static class ListExtensions
    {
        /// <summary>
        /// A new list with each item converted, in the same order.
        /// </summary>
        public static List<TResult> ToConvertedList<T, TResult>(this IReadOnlyCollection<T> source, Func<T, TResult> convert)
        {
            var result = new List<TResult>(source.Count);
            foreach (var item in source)
            {
                result.Add(convert(item));
            }
            return result;
        }
    }
}
