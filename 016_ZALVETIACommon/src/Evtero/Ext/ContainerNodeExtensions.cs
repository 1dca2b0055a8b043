using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Scene.V3;

namespace Evtero.Ext
{
    /// <summary>
    /// A container's children of a type (a node class or an interface its controls implement).
    /// </summary>
    public static class ContainerNodeExtensions
    {
        /// <summary>
        /// The first child of the type, or null where none is.
        /// </summary>
        public static T GetFirstChildOfType<T>(this ContainerNode container) where T : class
        {
            return container.Children.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// The children of the type, in the order they stand in the container.
        /// </summary>
        public static List<T> GetChildrenOfTypeInOrder<T>(this ContainerNode container)
        {
            return container.Children.OfType<T>().ToList();
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }
    }
}
