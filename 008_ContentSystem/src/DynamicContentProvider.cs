/*
 * Layers runtime-registered content over a ContentProvider. Registered nodes live in a separate
 * map guarded by a lock, while each node is linked into the shared tree under its nearest existing
 * ancestor path. Contains, Get and CreateChild check the underlying provider first and fall back
 * to the registered map. Registration refuses keys already present in either. Dispose only
 * disposes the underlying provider.
 */
using System.Collections.Generic;
using System.Linq;

using XLog;
using Evtero.Content;


namespace ContentSystem
{
    public class DynamicContentProvider : IContentProvider, IDynamicContentRegistrar
    {
        private readonly ContentProvider _contentProvider;
        private readonly Dictionary<string, ContentNode> _mapExt;

        public DynamicContentProvider(ContentProvider contentProvider)
        {
            _contentProvider = contentProvider;
            _mapExt = new Dictionary<string, ContentNode>();
        }

        public bool Contains(string path)
        {
            if (_contentProvider.Contains(path))
                return true;

            lock (_mapExt)
            {
                return _mapExt.ContainsKey(path);
            }
        }

        public ContentNode Get(string key) => GetNode(key).Use();
        public IContentProvider CreateChild(string key)
        {
            return new ContentProvider(new ContentHierarchy(GetNode(key), null, externallyOwned:true));
        }

        public bool Unload(string key)
        {
            if (_contentProvider.Unload(key))
                return true;

            // Also reached when the key exists underneath but is in use, because the underlying
            // Unload returns false for that too, after logging its own warning.
            var contentNode = GetInternal(key, false);
            if (contentNode != null)
            {
                if (contentNode.IsUsed)
                {
                    Log.Warn($"Failed to unload content manager[{key}], because it is still being used");
                    return false;
                }
                // The node stays registered and in the tree; only its manager is unloaded.
                contentNode.ContentManager.UnLoad();
                return true;
            }
            else
            {
                Log.Warn($"Failed to unload content manager[{key}], because it doesn't exist");
                return false;
            }
        }

        public void RegisterContent(string path, IHierarchicContentManager contentManager)
        {
            if (_contentProvider.Contains(path))
                throw new ContentException($"{nameof(ContentNode)}[{path}] already exists in underlying content provider");

            lock (_mapExt)
            {
                if (_mapExt.ContainsKey(path))
                    throw new ContentException($"{nameof(ContentNode)}[{path}] already exists");

                var parentNode = FindParent(path);
                // Set explicitly because assigning a null Parent to a new node returns early and
                // never touches the manager's parent.
                contentManager.Parent = parentNode?.ContentManager;
                var contentNode = new ContentNode(path, contentManager)
                {
                    Parent = parentNode
                };
                // The node joins the tree but not the underlying hierarchy's key map, so only this
                // class finds it by key.
                _mapExt[path] = contentNode;
            }
        }

        public void UnregisterContent(string path, bool withChildren)
        {
            if (_contentProvider.Contains(path))
                throw new ContentException($"{nameof(ContentNode)}[{path}] from underlying content provider could not be unregistered");

            lock (_mapExt)
            {
                // Monitor locks are reentrant, so GetInternal taking the same lock does not block;
                // it throws if the path was never registered.
                var oneNode = GetInternal(path, true);
                if (oneNode.IsUsed)
                    throw new ContentException($"Trying to unregister {nameof(ContentNode)}[{path}] while it is still being used");

                if (withChildren)
                {
                    // Every key in the subtree leaves the map, but only this node's manager is
                    // disposed below; the children stay attached under the detached node.
                    foreach (var contentNode in oneNode.Traverse())
                        _mapExt.Remove(contentNode.Key);
                }
                else
                {
                    _mapExt.Remove(path);

                    var parentNode = oneNode.Parent;
                    // The snapshot is needed because each Parent assignment removes the child from
                    // this node's live list. The children move up to the removed node's parent.
                    foreach (var childContentNode in oneNode.Children.ToList())
                        childContentNode.Parent = parentNode;
                }

                oneNode.Parent = null;
                // Also covers a node with no parent, where the Parent setter returns early.
                oneNode.ContentManager.Parent = null;
                oneNode.ContentManager.Dispose();
            }
        }
        
        public void Dispose()
        {
            _contentProvider.Dispose();
        }

        private ContentNode FindParent(string path)
        {
            ContentNode contentNode;
            string parentPath = path;
            do
            {
                var lastIndexOf = parentPath.LastIndexOf('/');
                // Strips one segment per pass: "a/b/c" tries "a/b", then "a", then "". The empty
                // key matches the builder's empty-key root when one exists; otherwise the result
                // is null.
                parentPath = lastIndexOf == -1 ? string.Empty : parentPath.Substring(0, lastIndexOf);
                contentNode = GetInternal(parentPath, false) ?? _contentProvider.GetInternal(parentPath, false);
            } while (contentNode == null && parentPath != string.Empty);

            return contentNode;
        }
        
        private ContentNode GetNode(string key)
        {
            var contentNode = _contentProvider.GetInternal(key, false);
            contentNode = contentNode ?? GetInternal(key, true);
            return contentNode;
        }

        private ContentNode GetInternal(string key, bool throwIfMissing)
        {
            ContentNode result;
            lock (_mapExt)
            {
                if (!_mapExt.TryGetValue(key, out result) && throwIfMissing)
                    throw new ContentException($"Couldn't find {nameof(ContentNode)}[{key}]");
            }

            return result;
        }
        
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(DynamicContentProvider));
    }

}
