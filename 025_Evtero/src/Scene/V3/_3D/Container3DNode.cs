/*
 * Keeps child 3D nodes in a ComponentCollection and carries its own lifecycle state to them. A
 * child added while the container is in the update-render loop, or is initializing or initialized,
 * is brought into that state at once. A removed child is taken out of the loop and is
 * deinitialized or disposed according to the remove mode. Synchronous initialization runs the
 * container's own base step before its children. The async path runs the children first and its
 * own base step last. Deinitialization visits the children in reverse order before the container's
 * own.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero.Components;

namespace Evtero.Scene.V3._3D
{
	/// <summary>
	/// A 3D node that holds other 3D nodes; children join its initialization and update loop
	/// state as they are added.
	/// </summary>
	public class Container3DNode : Abstract3DNode
	{
		private readonly ComponentCollection<Abstract3DNode> _components;

		public Container3DNode(Game game, int capacity = 0) : base(game)
		{
			_components = new ComponentCollection<Abstract3DNode>(capacity);
			_components.ComponentAdded += OnChildAdded;
			_components.ComponentRemoved += OnChildRemoved;
		}

		public override IReadOnlyList<Abstract3DNode> Children => _components.All;

		public void AddChild(Abstract3DNode child) => _components.Add(child);

		public void RemoveChild(Abstract3DNode child, ComponentRemoveMode mode = ComponentRemoveMode.Deinitialize) => _components.Remove(child, mode);

		private void OnChildAdded(Abstract3DNode child)
		{
			// The loop flag is set before Initialize, so the child already counts as in the loop
			// while it initializes.
			if (InUpdateRenderLoop)
				child.SetInUpdateRenderLoop(true);
			if (IsInitialized || IsBeginInitialize)
				child.Initialize();
		}

		private void OnChildRemoved(Abstract3DNode child, ComponentRemoveMode mode)
		{
			if (InUpdateRenderLoop)
				child.SetInUpdateRenderLoop(false);
			// Deinitialize mode deinitializes the child only if the container itself is
			// initializing or initialized. Dispose mode disposes it in every state. Any other mode
			// only clears the loop flag.
			if (mode == ComponentRemoveMode.Deinitialize && (IsInitialized || IsBeginInitialize))
				child.Deinitialize();
			if (mode == ComponentRemoveMode.Dispose)
				child.Dispose();
		}

		/// <summary>
		/// Cascades to every child, so setting the flag on the root covers the whole subtree.
		/// </summary>
		public override void SetInUpdateRenderLoop(bool inLoop)
		{
			base.SetInUpdateRenderLoop(inLoop);
			var children = _components.All;
			for (int i = 0; i < children.Count; i++)
				children[i].SetInUpdateRenderLoop(inLoop);
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			var children = _components.All;
			for (int i = 0; i < children.Count; i++)
				children[i].Initialize();
		}

		protected override async Task OnInitializeAsync()
		{
			var children = _components.All;
			for (int i = 0; i < children.Count; i++)
				await children[i].InitializeAsync();
			await base.OnInitializeAsync();
		}

		protected override void OnDeinitialize()
		{
			var children = _components.All;
			// Reverse order: the last child added is torn down first.
			for (int i = children.Count - 1; i >= 0; i--)
				children[i].Deinitialize();
			base.OnDeinitialize();
		}

		protected override void Dispose(bool disposing)
		{
			// RemoveAll in Dispose mode goes through OnChildRemoved, which disposes each child.
			if (disposing)
				_components.RemoveAll(ComponentRemoveMode.Dispose);
			base.Dispose(disposing);
		}
	}
}
