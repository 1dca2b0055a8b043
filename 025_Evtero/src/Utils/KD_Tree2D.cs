/*
 * Packs rectangles into a region by binary splitting. A leaf is claimed when a request matches its
 * size exactly. A larger leaf splits along the axis with more spare room into a piece sized to the
 * request and a remainder, with a one-unit gap between them. Insert returns null when nothing
 * fits, while Append grows the root with a new sibling to the right or below, whichever gives the
 * smaller area. Each new node registers in the tree's area-sorted list, and a node leaves that
 * list when it is claimed or split.
 */
using System;
using System.Collections.Generic;

namespace Evtero.Utils
{
    internal class KdNodeSquareComparer : IComparer<KdNode>
    {
        public int Compare(KdNode x, KdNode y)
        {
            // y minus x sorts larger areas first.
            return (y.Frame.Width * y.Frame.Height) - (x.Frame.Width * x.Frame.Height);
        }
    }

    public class KdTree
    {
        private static readonly KdNodeSquareComparer Comparer = new KdNodeSquareComparer();
        private readonly List<KdNode> _sortedBySquareList;
        private KdNode _root;

        public KdTree(Rectangle frame)
        {
            _sortedBySquareList = new List<KdNode>();
            _root = new KdNode(this, frame);
        }

        public KdNode Insert(in Size rect)
        {
            return _root.Insert(rect);
        }

        public KdNode Append(in Size rect)
        {
            var node = _root.Insert(rect);
            if (node != null)
            {
                return node;
            }

            // Growing to the right adds the request width plus a one-unit gap and takes the larger
            // height.
            var newRootWRisOneLess = _root.Frame.Width + rect.Width + 1;
            var newRootWRhOneMore = Math.Max(_root.Frame.Height, rect.Height);

            var newRootHRsWMore = Math.Max(_root.Frame.Width, rect.Width);
            var newRootHRhOneMore = _root.Frame.Height + rect.Height + 1;

            var AspectWRIsOne = newRootHRsWMore * newRootHRhOneMore;
            var AspectHRIsOne = newRootWRisOneLess * newRootWRhOneMore;

            // Example: root 100x50, request 30x40. Growing below gives 100 * 91 = 9100, and
            // growing right gives 131 * 50 = 6550, so the tree grows right.
            if (AspectWRIsOne < AspectHRIsOne)
            {
                var a = new KdNode(this, new Rectangle(0, 0, newRootHRsWMore, newRootHRhOneMore));
                var b = new KdNode(this, new Rectangle(0, _root.Frame.Height + 1, newRootHRsWMore, rect.Height));
                a.Child1St = _root;
                a.Child2Nd = b;
                _root = a;
                // The new sibling is exactly as tall (or wide) as the request and at least as
                // large on the other axis, so the insert succeeds.
                return b.Insert(rect);
            }
            var c = new KdNode(this, new Rectangle(0, 0, newRootWRisOneLess, newRootWRhOneMore));
            var d = new KdNode(this, new Rectangle(_root.Frame.Width + 1, 0, rect.Width, newRootWRhOneMore));
            c.Child1St = _root;
            c.Child2Nd = d;
            _root = c;
            return d.Insert(rect);
        }

        internal void AddFreeKdNode(KdNode node)
        {
            // When no node of equal area exists, ~index gives the insertion point, so the list
            // stays sorted either way.
            var index = _sortedBySquareList.BinarySearch(node, Comparer);
            if (index < 0)
            {
                index = ~index;
            }
            _sortedBySquareList.Insert(index, node);
        }

        internal void RemoveFreeKdNode(KdNode node)
        {
            // KdNode keeps reference equality, so this removes that exact node with a linear scan.
            _sortedBySquareList.Remove(node);
        }
    }

    public class KdNode
    {
        private readonly KdTree _tree;
        private bool _isFree = true;
        internal KdNode Child1St;
        internal KdNode Child2Nd;
        public readonly Rectangle Frame;

        public KdNode(KdTree tree, Rectangle frame)
        {
            Frame = frame;
            _tree = tree;
            _tree.AddFreeKdNode(this);
        }

        public KdNode Insert(in Size rect)
        {
            // A split node only routes requests, trying the first child before the second.
            if (Child1St != null && Child2Nd != null)
            {
                return Child1St.Insert(rect) ?? Child2Nd.Insert(rect);
            }

            if (!_isFree)
            {
                return null;
            }

            if (Frame.Width < rect.Width || Frame.Height < rect.Height)
            {
                return null;
            }

            if (Frame.Width == rect.Width && Frame.Height == rect.Height)
            {
                _isFree = false;
                _tree.RemoveFreeKdNode(this);
                return this;
            }

            // Example: frame 100x50, request 30x20 gives w 70 and h 30, so the split is vertical
            // into 30x50 and 69x50 (after the gap). The 30x50 child then splits into 30x20 and
            // 30x29, and the 30x20 piece is claimed.
            var w = Frame.Width - rect.Width;
            var h = Frame.Height - rect.Height;
            if (w > h)
            {
                Child1St = new KdNode(_tree, new Rectangle(Frame.X, Frame.Y, rect.Width, Frame.Height));
                Child2Nd = new KdNode(_tree, new Rectangle(Frame.X + rect.Width + 1, Frame.Y, Frame.Width - rect.Width - 1,
                    Frame.Height));
            }
            else
            {
                Child1St = new KdNode(_tree, new Rectangle(Frame.X, Frame.Y, Frame.Width, rect.Height));
                Child2Nd = new KdNode(_tree, new Rectangle(Frame.X, Frame.Y + rect.Height + 1, Frame.Width,
                    Frame.Height - rect.Height - 1));
            }

            // The first child already matches the request on one axis, so the recursion ends in an
            // exact match after at most one more split.
            _tree.RemoveFreeKdNode(this);
            return Child1St.Insert(rect);
        }
    }
}
