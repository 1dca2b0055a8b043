/*
 * Wraps one shared System.Random instance, so all callers draw from the same sequence, and adds
 * helpers for picking and shuffling collection items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evtero.Ext.Utils
{
   public static class RandomUtils
   {
      private static readonly Random Random = new Random();

      public static int Next()
      {
         return Random.Next();
      }

      public static int Next(int maxValue)
      {
         return Random.Next(maxValue);
      }

      public static int Next(int minValue, int maxValue)
      {
         return Random.Next(minValue, maxValue);
      }

      public static double NextDouble()
      {
         return Random.NextDouble();
      }

      public static int RandomIndex<T>(this ICollection<T> list)
      {
         // The upper bound is exclusive. An empty collection gives 0, so RandomElement on an empty
         // list throws at the indexer.
         return Random.Next(0, list.Count);
      }

      public static T RandomElement<T>(this IList<T> list)
      {
         return list[RandomIndex(list)];
      }

      public static IEnumerable<T> Randomize<T>(this IEnumerable<T> enumerable)
      {
         // Orders by random keys lazily, so each enumeration of the result gives a new order.
         return enumerable.OrderBy((i) => Random.Next());
      }
   }
}
