using System.Collections.Generic;
using Evtero.Physics.Common;

namespace Evtero.Physics.Collision
{
	/// <summary>
	/// A node of the dynamic tree. Leaves hold a proxy's fat box and user data; inner nodes the
	/// union of their children. Free nodes are chained through Next.
	/// </summary>
	public class TreeNode
	{
		public AABB Aabb;
		public object UserData;
		/// <summary> Parent when in the tree, next free node when free. </summary>
		public int ParentOrNext;
		public int Child1;
		public int Child2;
		/// <summary> Leaf 0, free node -1. </summary>
		public int Height;
		public bool Moved;

		public bool IsLeaf() { return Child1 == DynamicTree.NullNode; }
	}

	/// <summary>
	/// A bounding volume tree of fat boxes: proxies only move in the tree once they leave their
	/// enlarged box. Nodes live in an array from the allocator's tree node pool.
	/// </summary>
	public class DynamicTree
	{
		public const int NullNode = -1;

		private readonly Allocator _allocator;
		private TreeNode[] _nodes;
		private int _root = NullNode;
		private int _nodeCount;
		private int _freeList;

		public DynamicTree(Allocator allocator)
		{
			_allocator = allocator;
			_nodes = _allocator.TreeNodeArrays.GetArray(16);
			LinkFree(0);
		}

		private void LinkFree(int from)
		{
			for (int i = from; i < _nodes.Length - 1; ++i)
			{
				_nodes[i].ParentOrNext = i + 1;
				_nodes[i].Height = -1;
			}
			_nodes[_nodes.Length - 1].ParentOrNext = NullNode;
			_nodes[_nodes.Length - 1].Height = -1;
			_freeList = from;
		}

		private int AllocateNode()
		{
			if (_freeList == NullNode)
			{
				TreeNode[] old = _nodes;
				_nodes = _allocator.TreeNodeArrays.GetArray(old.Length * 2);
				for (int i = 0; i < old.Length; ++i)
				{
					TreeNode spare = _nodes[i];
					_nodes[i] = old[i];
					old[i] = spare;
				}
				_allocator.TreeNodeArrays.ReleaseArray(old);
				LinkFree(_nodeCount);
			}

			int nodeId = _freeList;
			TreeNode node = _nodes[nodeId];
			_freeList = node.ParentOrNext;
			node.ParentOrNext = NullNode;
			node.Child1 = NullNode;
			node.Child2 = NullNode;
			node.Height = 0;
			node.UserData = null;
			node.Moved = false;
			++_nodeCount;
			return nodeId;
		}

		private void FreeNode(int nodeId)
		{
			_nodes[nodeId].ParentOrNext = _freeList;
			_nodes[nodeId].Height = -1;
			_nodes[nodeId].UserData = null;
			_freeList = nodeId;
			--_nodeCount;
		}

		/// <summary> Adds a leaf for aabb, enlarged by the extension margin; returns its id. </summary>
		public int CreateProxy(ref AABB aabb, object userData)
		{
			int proxyId = AllocateNode();
			Vector2D r = new Vector2D(Settings.AabbExtension, Settings.AabbExtension);
			_nodes[proxyId].Aabb.LowerBound = aabb.LowerBound - r;
			_nodes[proxyId].Aabb.UpperBound = aabb.UpperBound + r;
			_nodes[proxyId].UserData = userData;
			_nodes[proxyId].Height = 0;
			_nodes[proxyId].Moved = true;
			InsertLeaf(proxyId);
			return proxyId;
		}

		public void DestroyProxy(int proxyId)
		{
			RemoveLeaf(proxyId);
			FreeNode(proxyId);
		}

		/// <summary>
		/// Moves a proxy; returns false (and does nothing) while the new box is still inside the
		/// fat one. The new fat box is stretched along the displacement.
		/// </summary>
		public bool MoveProxy(int proxyId, ref AABB aabb, Vector2D displacement)
		{
			if (_nodes[proxyId].Aabb.Contains(ref aabb))
			{
				return false;
			}

			RemoveLeaf(proxyId);

			Vector2D r = new Vector2D(Settings.AabbExtension, Settings.AabbExtension);
			AABB b;
			b.LowerBound = aabb.LowerBound - r;
			b.UpperBound = aabb.UpperBound + r;
			Vector2D d = Settings.AabbMultiplier * displacement;
			if (d.X < 0.0f) b.LowerBound.X += d.X; else b.UpperBound.X += d.X;
			if (d.Y < 0.0f) b.LowerBound.Y += d.Y; else b.UpperBound.Y += d.Y;
			_nodes[proxyId].Aabb = b;

			InsertLeaf(proxyId);
			_nodes[proxyId].Moved = true;
			return true;
		}

		public object GetUserData(int proxyId) { return _nodes[proxyId].UserData; }

		public bool WasMoved(int proxyId) { return _nodes[proxyId].Moved; }

		public void ClearMoved(int proxyId) { _nodes[proxyId].Moved = false; }

		public void GetFatAABB(int proxyId, out AABB aabb) { aabb = _nodes[proxyId].Aabb; }

		/// <summary> Calls back every leaf whose fat box overlaps aabb until the callback says stop. </summary>
		public void Query(System.Func<int, bool> callback, ref AABB aabb)
		{
			Stack<int> stack = _allocator.StackOfIntObjects.GetObject();
			stack.Clear();
			stack.Push(_root);
			while (stack.Count > 0)
			{
				int nodeId = stack.Pop();
				if (nodeId == NullNode)
				{
					continue;
				}
				TreeNode node = _nodes[nodeId];
				if (AABB.TestOverlap(ref node.Aabb, ref aabb))
				{
					if (node.IsLeaf())
					{
						if (!callback(nodeId))
						{
							break;
						}
					}
					else
					{
						stack.Push(node.Child1);
						stack.Push(node.Child2);
					}
				}
			}
			stack.Clear();
			_allocator.StackOfIntObjects.ReleaseObject(stack);
		}

		/// <summary> Gives the tree's nodes back to the allocator. </summary>
		public void Destroy()
		{
			_allocator.TreeNodeArrays.ReleaseArray(_nodes);
			_nodes = null;
		}

		private void InsertLeaf(int leaf)
		{
			if (_root == NullNode)
			{
				_root = leaf;
				_nodes[_root].ParentOrNext = NullNode;
				return;
			}

			// Find the best sibling by the surface area heuristic.
			AABB leafAABB = _nodes[leaf].Aabb;
			int index = _root;
			while (!_nodes[index].IsLeaf())
			{
				int child1 = _nodes[index].Child1;
				int child2 = _nodes[index].Child2;
				float area = _nodes[index].Aabb.GetPerimeter();

				AABB combined = default(AABB);
				combined.Combine(ref _nodes[index].Aabb, ref leafAABB);
				float combinedArea = combined.GetPerimeter();

				float cost = 2.0f * combinedArea;
				float inheritanceCost = 2.0f * (combinedArea - area);

				float cost1 = ChildCost(child1, ref leafAABB) + inheritanceCost;
				float cost2 = ChildCost(child2, ref leafAABB) + inheritanceCost;

				if (cost < cost1 && cost < cost2)
				{
					break;
				}
				index = cost1 < cost2 ? child1 : child2;
			}

			int sibling = index;
			int oldParent = _nodes[sibling].ParentOrNext;
			int newParent = AllocateNode();
			_nodes[newParent].ParentOrNext = oldParent;
			_nodes[newParent].UserData = null;
			_nodes[newParent].Aabb.Combine(ref leafAABB, ref _nodes[sibling].Aabb);
			_nodes[newParent].Height = _nodes[sibling].Height + 1;

			if (oldParent != NullNode)
			{
				if (_nodes[oldParent].Child1 == sibling) _nodes[oldParent].Child1 = newParent;
				else _nodes[oldParent].Child2 = newParent;
			}
			else
			{
				_root = newParent;
			}
			_nodes[newParent].Child1 = sibling;
			_nodes[newParent].Child2 = leaf;
			_nodes[sibling].ParentOrNext = newParent;
			_nodes[leaf].ParentOrNext = newParent;

			// Refit the boxes and heights up to the root.
			index = _nodes[leaf].ParentOrNext;
			while (index != NullNode)
			{
				int child1 = _nodes[index].Child1;
				int child2 = _nodes[index].Child2;
				_nodes[index].Height = 1 + System.Math.Max(_nodes[child1].Height, _nodes[child2].Height);
				_nodes[index].Aabb.Combine(ref _nodes[child1].Aabb, ref _nodes[child2].Aabb);
				index = _nodes[index].ParentOrNext;
			}
		}

		private float ChildCost(int child, ref AABB leafAABB)
		{
			AABB aabb = default(AABB);
			aabb.Combine(ref leafAABB, ref _nodes[child].Aabb);
			if (_nodes[child].IsLeaf())
			{
				return aabb.GetPerimeter();
			}
			return aabb.GetPerimeter() - _nodes[child].Aabb.GetPerimeter();
		}

		private void RemoveLeaf(int leaf)
		{
			if (leaf == _root)
			{
				_root = NullNode;
				return;
			}

			int parent = _nodes[leaf].ParentOrNext;
			int grandParent = _nodes[parent].ParentOrNext;
			int sibling = _nodes[parent].Child1 == leaf ? _nodes[parent].Child2 : _nodes[parent].Child1;

			if (grandParent != NullNode)
			{
				if (_nodes[grandParent].Child1 == parent) _nodes[grandParent].Child1 = sibling;
				else _nodes[grandParent].Child2 = sibling;
				_nodes[sibling].ParentOrNext = grandParent;
				FreeNode(parent);

				int index = grandParent;
				while (index != NullNode)
				{
					int child1 = _nodes[index].Child1;
					int child2 = _nodes[index].Child2;
					_nodes[index].Aabb.Combine(ref _nodes[child1].Aabb, ref _nodes[child2].Aabb);
					_nodes[index].Height = 1 + System.Math.Max(_nodes[child1].Height, _nodes[child2].Height);
					index = _nodes[index].ParentOrNext;
				}
			}
			else
			{
				_root = sibling;
				_nodes[sibling].ParentOrNext = NullNode;
				FreeNode(parent);
			}
		}
	}

	/// <summary> Two overlapping proxies found by the broad phase. </summary>
	public struct Pair
	{
		public int ProxyIdA;
		public int ProxyIdB;
	}

	/// <summary>
	/// Keeps the moved proxies and, on UpdatePairs, reports each new overlapping pair once.
	/// </summary>
	public class BroadPhase
	{
		private readonly Allocator _allocator;
		private readonly DynamicTree _tree;
		private int[] _moveBuffer;
		private int _moveCount;
		private Pair[] _pairBuffer;
		private int _pairCount;
		private int _queryProxyId;
		private readonly System.Func<int, bool> _queryCallback;

		public BroadPhase(Allocator allocator)
		{
			_allocator = allocator;
			_tree = new DynamicTree(allocator);
			_moveBuffer = allocator.IntArrays.GetArray(16);
			_pairBuffer = allocator.PairArrays.GetArray(16);
			_queryCallback = QueryCallback;
		}

		public int CreateProxy(ref AABB aabb, object userData)
		{
			int proxyId = _tree.CreateProxy(ref aabb, userData);
			BufferMove(proxyId);
			return proxyId;
		}

		public void DestroyProxy(int proxyId)
		{
			UnBufferMove(proxyId);
			_tree.DestroyProxy(proxyId);
		}

		public void MoveProxy(int proxyId, ref AABB aabb, Vector2D displacement)
		{
			if (_tree.MoveProxy(proxyId, ref aabb, displacement))
			{
				BufferMove(proxyId);
			}
		}

		/// <summary> Makes the proxy look moved, so its pairs are looked for again. </summary>
		public void TouchProxy(int proxyId)
		{
			BufferMove(proxyId);
		}

		public object GetUserData(int proxyId) { return _tree.GetUserData(proxyId); }

		public bool TestOverlap(int proxyIdA, int proxyIdB)
		{
			_tree.GetFatAABB(proxyIdA, out AABB a);
			_tree.GetFatAABB(proxyIdB, out AABB b);
			return AABB.TestOverlap(ref a, ref b);
		}

		public void GetFatAABB(int proxyId, out AABB aabb) { _tree.GetFatAABB(proxyId, out aabb); }

		public void Query(System.Func<int, bool> callback, ref AABB aabb) { _tree.Query(callback, ref aabb); }

		/// <summary> Calls addPair with the user data of each pair that began to overlap. </summary>
		public void UpdatePairs(System.Action<object, object> addPair)
		{
			_pairCount = 0;
			for (int i = 0; i < _moveCount; ++i)
			{
				_queryProxyId = _moveBuffer[i];
				if (_queryProxyId == DynamicTree.NullNode)
				{
					continue;
				}
				_tree.GetFatAABB(_queryProxyId, out AABB fatAABB);
				_tree.Query(_queryCallback, ref fatAABB);
			}

			for (int i = 0; i < _pairCount; ++i)
			{
				Pair pair = _pairBuffer[i];
				addPair(_tree.GetUserData(pair.ProxyIdA), _tree.GetUserData(pair.ProxyIdB));
			}

			for (int i = 0; i < _moveCount; ++i)
			{
				int proxyId = _moveBuffer[i];
				if (proxyId != DynamicTree.NullNode)
				{
					_tree.ClearMoved(proxyId);
				}
			}
			_moveCount = 0;
		}

		private bool QueryCallback(int proxyId)
		{
			if (proxyId == _queryProxyId)
			{
				return true;
			}
			// Both moved: the pair is reported from the lower id only.
			if (_tree.WasMoved(proxyId) && proxyId > _queryProxyId)
			{
				return true;
			}
			if (_pairCount == _pairBuffer.Length)
			{
				Pair[] old = _pairBuffer;
				_pairBuffer = _allocator.PairArrays.GetArray(old.Length * 2);
				System.Array.Copy(old, _pairBuffer, _pairCount);
				_allocator.PairArrays.ReleaseArray(old);
			}
			_pairBuffer[_pairCount].ProxyIdA = System.Math.Min(proxyId, _queryProxyId);
			_pairBuffer[_pairCount].ProxyIdB = System.Math.Max(proxyId, _queryProxyId);
			++_pairCount;
			return true;
		}

		private void BufferMove(int proxyId)
		{
			if (_moveCount == _moveBuffer.Length)
			{
				int[] old = _moveBuffer;
				_moveBuffer = _allocator.IntArrays.GetArray(old.Length * 2);
				System.Array.Copy(old, _moveBuffer, _moveCount);
				_allocator.IntArrays.ReleaseArray(old);
			}
			_moveBuffer[_moveCount++] = proxyId;
		}

		private void UnBufferMove(int proxyId)
		{
			for (int i = 0; i < _moveCount; ++i)
			{
				if (_moveBuffer[i] == proxyId)
				{
					_moveBuffer[i] = DynamicTree.NullNode;
				}
			}
		}

		public void Destroy()
		{
			_tree.Destroy();
			_allocator.IntArrays.ReleaseArray(ref _moveBuffer);
			_allocator.PairArrays.ReleaseArray(ref _pairBuffer);
		}
	}
}
