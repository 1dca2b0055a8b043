/*
 * Groups disposables under an owner object in a ConditionalWeakTable, which holds owners weakly,
 * so each owner's list lives only as long as the owner does. DisposeAndRemove disposes one owner's
 * list in insertion order and then drops the entry. An owner collected before that takes its list
 * with it, and the list is never disposed.
 */
using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;


namespace Evtero.Utils
{
    public class DisposeCollector
    {
        private readonly ConditionalWeakTable<object, List<IDisposable>> _disposableOwnershipTable;

        public DisposeCollector()
        {
            _disposableOwnershipTable = new ConditionalWeakTable<object, List<IDisposable>>();
        }

        public T Add<T>(object key, T disposable) where T : IDisposable
        {
            _disposableOwnershipTable.GetOrCreateValue(key).Add(disposable);
            return disposable;
        }

        public T Remove<T>(object key, T disposable) where T : IDisposable
        {
            // Because of GetOrCreateValue, removing under an unknown owner leaves an empty list
            // behind.
            _disposableOwnershipTable.GetOrCreateValue(key).Remove(disposable);
            return disposable;
        }

        public void DisposeAndRemove(object key)
        {
            _disposableOwnershipTable.TryGetValue(key, out var list);
            if (list != null)
            {
                for (var i = 0; i < list.Count; i++)
                {
                    list[i].Dispose();
                }
                _disposableOwnershipTable.Remove(key);
            }
        }
    }
}
