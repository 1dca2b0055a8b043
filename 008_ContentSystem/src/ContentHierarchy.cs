/*
 * Indexes a content-node tree by key and holds one usage of its root. The constructor copies every
 * node reachable from the root into a lookup map and calls Use on the root; Dispose releases that
 * usage. Lookups only see nodes that were in the tree at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentSystem
{
    public class ContentHierarchy : IDisposable
    {
        private readonly Action _onDispose;
        private readonly bool _externallyOwned;
        private readonly ContentNode _root;
        private readonly Dictionary<string, ContentNode> _map;

        public ContentHierarchy(ContentNode root, Action onDispose, bool externallyOwned = false)
        {
            _onDispose = onDispose;
            _externallyOwned = externallyOwned;
            // ToDictionary throws if two nodes share a key, and because the map is built before
            // Use, a duplicate leaves the root's count untouched.
            _map = root.Traverse().ToDictionary(n => n.Key, n => n);
            _root = root.Use();
        }

        public bool Contains(string key)
        {
            return _map.ContainsKey(key);
        }

        public ContentNode Get(string key, bool throwIfMissing)
        {
            if (!_map.TryGetValue(key, out var result) && throwIfMissing)
                throw new ContentException($"Couldn't find {nameof(ContentNode)}[{key}]");

            return result;
        }

        public void Remove(string key)
        {
            if (!_map.ContainsKey(key))
                throw new ContentException($"Couldn't find {nameof(ContentNode)}[{key}]");
            // Disposing releases one caller usage, which may unload content; the node stays in the
            // tree and only leaves the map.
            if(_map[key].IsUsed)
                _map[key].Dispose();
            _map.Remove(key);
        }

        public void Dispose()
        {
            // An owned root is detached from its parent and its manager disposed. A hierarchy made
            // by CreateChild passes externallyOwned, so the shared node keeps its parent and
            // manager.
            if (!_externallyOwned)
            {
                _root.Parent = null;
                _root.ContentManager.Dispose();
            }
            _root.Dispose();
            
            _onDispose?.Invoke();
        }
    }
}
