/*
 * Links content managers into a tree in which each manager first tries its own stream opening and
 * loading and falls back to its parent only when the result is null. A lookup therefore climbs
 * toward the root and returns the first non-null answer, or null if no level has one. Subclasses
 * supply the local open and load steps and UnLoad, while this base keeps Parent and the children
 * lists pointing at each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Evtero.Content
{
	/// <summary>
	/// A content manager in a tree: what it does not hold itself is looked up in its parent, and
	/// so on up to the root. UnloadHierarchy unloads it and everything below it.
	/// </summary>
	public abstract class AbstractHierarchicContentManager : Disposable, IHierarchicContentManager
	{
		private readonly List<IHierarchicContentManager> _children = new List<IHierarchicContentManager>();

		protected AbstractHierarchicContentManager(IHierarchicContentManager parent)
		{
			// Parent is not set here directly; the parent's AddChild assigns it.
			parent?.AddChild(this);
		}

		public object Tag { get; set; }

		public IHierarchicContentManager Parent { get; set; }

		public IReadOnlyList<IHierarchicContentManager> Children => _children;

		public void AddChild(IHierarchicContentManager manager)
		{
			if (manager == null || _children.Contains(manager))
				return;
			// Detaching the manager from its former parent first keeps it in only one children
			// list.
			manager.Parent?.RemoveChild(manager);
			_children.Add(manager);
			manager.Parent = this;
		}

		public void RemoveChild(IHierarchicContentManager manager)
		{
			// Parent is cleared only when it still points here, so a manager that has already
			// moved to another parent keeps its new link.
			if (_children.Remove(manager) && manager.Parent == this)
				manager.Parent = null;
		}

		protected abstract Stream OpenContentStream(string name);

		protected abstract Task<Stream> OpenContentStreamAsync(string name);

		protected abstract object ContentLoad(ResourceInfo resourceInfo);

		protected abstract Task<object> ContentLoadAsync(ResourceInfo resourceInfo);

		public virtual string CombinePath(string path1, string path2) => Path.Combine(path1, path2);

		/// <summary>
		/// A parent is asked only when this manager returns null. The same null check drives the
		/// fallback in OpenStreamAsync, Load and LoadAsync.
		/// </summary>
		public Stream OpenStream(string name) => OpenContentStream(name) ?? Parent?.OpenStream(name);

		public async Task<Stream> OpenStreamAsync(string name)
		{
			var stream = await OpenContentStreamAsync(name);
			if (stream == null && Parent != null)
				stream = await Parent.OpenStreamAsync(name);
			return stream;
		}

		public T Load<T>(string name) where T : class => Load(new ResourceInfo(typeof(T), name)) as T;

		public async Task<T> LoadAsync<T>(string name) where T : class => await LoadAsync(new ResourceInfo(typeof(T), name)) as T;

		public object Load(Type type, string name) => Load(new ResourceInfo(type, name));

		public Task<object> LoadAsync(Type type, string name) => LoadAsync(new ResourceInfo(type, name));

		public T Load<T>(ResourceInfo resourceInfo) where T : class => Load(resourceInfo) as T;

		public async Task<T> LoadAsync<T>(ResourceInfo resourceInfo) where T : class => await LoadAsync(resourceInfo) as T;

		public object Load(ResourceInfo resourceInfo) => ContentLoad(resourceInfo) ?? Parent?.Load(resourceInfo);

		public async Task<object> LoadAsync(ResourceInfo resourceInfo)
		{
			var value = await ContentLoadAsync(resourceInfo);
			if (value == null && Parent != null)
				value = await Parent.LoadAsync(resourceInfo);
			return value;
		}

		public abstract void UnLoad();

		public void UnloadHierarchy()
		{
			// Unloads this manager before its children, depth first; nothing is disposed and the
			// tree links stay in place.
			UnLoad();
			for (int i = 0; i < _children.Count; i++)
				_children[i].UnloadHierarchy();
		}

		protected override void Dispose(bool disposing)
		{
			// Only detaches this manager from its parent; its children keep their Parent link to
			// it and are neither unloaded nor disposed.
			if (disposing)
				Parent?.RemoveChild(this);
		}
	}
}
