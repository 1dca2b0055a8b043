using System;
using System.Linq;
using System.Collections.Generic;

namespace Evtero.Ext
{
	public static class EnumerableExt
	{
        /// <summary>
        /// Создаёт отложенная последовательность, которая начинается с указанного узла, и определяет 
        /// следующий узел  с использованием указанной функции 
        /// nextNodeGetter
        /// 
        /// Этот метод реализует алгоритм отложенного перебора звеньев из односвязного списка
        /// </summary>
        /// <typeparam name="T">Типы, из набора которого нужно осуществить перебор</typeparam>
        /// <param name="node">Имя первого узла для перехода по односвязному списку</param>
        /// <param name="nextNodeGetter">Лямбда выражение получения следующего узла</param>
        public static IEnumerable<T> CreateFromNode<T>(T node, Func<T, T> nextNodeGetter) where T:class
        {
            T tmp;
            tmp = node;
            // The start node is always yielded, even when it is null. The walk stops at the first
            // null the getter returns.
            yield return tmp;
            while ((tmp = nextNodeGetter(tmp)) != null)
                yield return tmp;

        }

        /// <summary>
        /// Добавляет данное значение или значения в конец последовательности
        /// </summary>
        /// <typeparam name="T">Типы элементов последовательности и объекта, объединяемого с последовательностью</typeparam>
        /// <param name="enumerable">Первая последовательность для объединения</param>
        /// <param name="data">Элемент, объединяемый с последовательностью</param>
        public static IEnumerable<T> Union<T>(this IEnumerable<T> enumerable, T data)
        {
            // Enumerable.Union removes duplicates, so data is not added if it is already present,
            // and repeats in the source collapse.
            return enumerable.Union(Enumerable.Repeat(data, 1));
        }

        /// <summary>
        /// Добавляет данное значение или значения в конец последовательности
        /// </summary>
        /// <typeparam name="T">Типы элементов последовательности и объекта, объединяемого с последовательностью</typeparam>
        /// <param name="enumerable">Первая последовательность для объединения</param>
        /// <param name="data">Элементы, объединяемые с последовательностью</param>
        public static IEnumerable<T> Union<T>(this IEnumerable<T> enumerable, params T[] data)
        {
            return enumerable.Union((IEnumerable<T>) data);
        }

        public static void Foreach<T>(this IReadOnlyList<List<T>> lists, Action<int, int,T> action)
        {
            for (int i = 0; i < lists.Count; i++)
                for (int j = 0; j < lists[i].Count; j++)
                    action(i, j, lists[i][j]);

        }
	}
}
