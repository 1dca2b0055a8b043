/*
 * Abstract resource container; the generic helpers forward to type-based reads and entry listings
 * that subclasses implement.
 */
using System;

using Evtero.Tools;

namespace Evtero.Resource.Package
{
    public abstract class Package : Disposable
    {
        /// <summary>
        /// The `as` cast yields null when the read object is not a T.
        /// </summary>
        public T ReadResource<T>(string name) where T : class => ReadResource(typeof(T), name) as T;

        public string[] GetEntries<T>() => GetEntries(typeof(T));

        public abstract object ReadResource(Type type, string name);

        public abstract string[] GetEntries(Type type);
    }
}
