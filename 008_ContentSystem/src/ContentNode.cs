/*
 * A reference-counted tree node that pairs a key with a hierarchic content manager. Parent,
 * AddChild and RemoveChild keep the child list, the parent link and the managers' parent links
 * consistent, whichever side is changed. Use and Free adjust a usage count. Dispose also lowers it
 * and, once it reaches zero, unloads the largest unused branch above the node.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

using XLog;
using Evtero.Content;

namespace ContentSystem
{
    public class ContentNode : IDisposable
    {
        private readonly List<ContentNode> _children;

        private ContentNode _parent;
        private int _usageCount;

        public readonly string Key;
        public readonly IHierarchicContentManager ContentManager;

        internal ContentNode(string key, IHierarchicContentManager contentManager)
        {
            Key = key;
            ContentManager = contentManager;

            _children = new List<ContentNode>();
        }

        public ContentNode Parent
        {
            get { return _parent; }
            set
            {
                if (value == _parent)
                    return;

                var oldParent = _parent;
                // Clearing _parent first makes the Parent = null assignment inside RemoveChild see
                // no change and return, so the two methods don't recurse into each other. AddChild
                // below stops the same way because _parent already equals the node.
                _parent = null;
                if (oldParent != null)
                    oldParent.RemoveChild(this);

                _parent = value;
                if (_parent != null)
                {
                    _parent.AddChild(this);
                    ContentManager.Parent = _parent.ContentManager;
                }
                else
                {
                    ContentManager.Parent = null;
                }
            }
        }

        /// <summary>
        /// Each call wraps the live list, so reparenting a child while iterating changes it
        /// underneath; UnregisterContent snapshots it with ToList for that reason.
        /// </summary>
        public ReadOnlyCollection<ContentNode> Children => new ReadOnlyCollection<ContentNode>(_children);

        internal bool IsSelfOrChildrenAreUsed
        {
            get { return _usageCount > 0 || Children.Any(c => c.IsSelfOrChildrenAreUsed); }
        }

        internal bool IsUsed => _usageCount > 0;

        /// <summary>
        /// A lazy preorder depth-first walk with an explicit stack. Children are pushed in list
        /// order, so they come out in reverse.
        /// </summary>
        public IEnumerable<ContentNode> Traverse()
        {
            var stack = new Stack<ContentNode>();
            stack.Push(this);
            do
            {
                var current = stack.Pop();
                yield return current;
                foreach (var child in current.Children)
                {
                    stack.Push(child);
                }
            }
            while (stack.Count > 0);
        }
        
        internal ContentNode Use()
        {
            var usageCount = Interlocked.Increment(ref _usageCount);
            Log.Trace($"Using '{Key}', usage count {usageCount}");
            return this;
        }

        /// <summary>
        /// Unlike Dispose, only lowers the count and never triggers an unload.
        /// </summary>
        internal void Free()
        {
            var usageCount = Interlocked.Decrement(ref _usageCount);
            Log.Trace($"Freeing '{Key}', usage count {usageCount}");
        }

        public void Dispose()
        {
            var usageCount = Interlocked.Decrement(ref _usageCount);
            Log.Trace($"Freeing '{Key}', usage count {usageCount}");

            if (usageCount <= 0)
                Unload();
        }

        public override string ToString()
        {
            return $"{nameof(ContentNode)} '{Key}': {_usageCount}";
        }

        public void AddChild(ContentNode contentNode)
        {
            if (_children.Contains(contentNode))
                return;

            _children.Add(contentNode);
            contentNode.Parent = this;
        }

        public void RemoveChild(ContentNode contentNode)
        {
            if (!_children.Contains(contentNode))
                return;

            _children.Remove(contentNode);
            contentNode.Parent = null;
        }
        
        private void Unload()
        {
            if (IsSelfOrChildrenAreUsed)
            {
                Log.Trace($"Unloading '{Key}' skipped as children are in use");
                return;
            }

            Log.Trace($"Unloading '{Key}' and its hierarchy");
            ContentNode contentNode = this;
            // Climbs while the parent's whole subtree is unused. For A→B→C with only C just
            // released, the walk reaches A and unloads from there; if A were still used, it would
            // stop at B.
            while (contentNode.Parent != null && !contentNode.Parent.IsSelfOrChildrenAreUsed)
                contentNode = contentNode.Parent;
            contentNode.ContentManager.UnloadHierarchy();
        }
        
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(ContentNode));
    }
}
