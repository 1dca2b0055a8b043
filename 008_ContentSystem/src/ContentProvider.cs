/*
 * Exposes a content hierarchy by key. Get hands out nodes with one usage taken, which the caller
 * gives back through Dispose or Free.
 */
using System;
using XLog;
using Evtero.Content;

namespace ContentSystem
{
    public class ContentProvider : IContentProvider
    {
        private readonly ContentHierarchy _hierarchy;

        public ContentProvider(ContentHierarchy hierarchy)
        {
            _hierarchy = hierarchy;
        }

        public void Dispose()
        {
            _hierarchy.Dispose();
        }

        public bool Contains(string key) => _hierarchy.Contains(key);
        public ContentNode Get(string key) => GetInternal(key, true).Use();
        public IContentProvider CreateChild(string key)
        {
            // The child hierarchy takes its own usage of the node and, being externally owned,
            // leaves the node's parent link and manager alone when disposed.
            return new ContentProvider(new ContentHierarchy(GetInternal(key, true), null, externallyOwned:true));
        }


        public bool Unload(string key)
        {
            var contentNode = GetInternal(key, false);
            // Returns false both when the key is missing and when the node is still used. An
            // unused node is unloaded and dropped from the map but stays in the tree.
            if (contentNode != null && !contentNode.IsUsed)
            {
                contentNode.ContentManager.UnLoad();
                _hierarchy.Remove(key);
                return true;
            }
            else
            {
                Log.Warn($"Failed to unload content manager[{key}], because it doesn't exist");
                return false;
            }
        }
        
        internal ContentNode GetInternal(string key, bool throwIfMissing) => _hierarchy.Get(key, throwIfMissing);
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(ContentProvider));

    }
}
