using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Evtero.Utils;

namespace Evtero.Content
{
	/// <summary>
	/// Loads resources by name and type through the registered content readers and keeps one
	/// copy of each (unless its reader disabled caching) until UnLoad. A loaded resource that is
	/// disposable is held by one reference of the manager, released on UnLoad.
	/// In Pessimistic mode loads run one at a time; in Optimistic mode they run in parallel and,
	/// when two threads read the same resource, the first stored copy wins.
	/// </summary>
	public abstract class AbstractContentManager : Disposable, IContentManager
	{
		public readonly Game Game;
		public readonly ContentReaderSupport Support;
		public readonly ContentManagerLockMode LockMode;

		private readonly Dictionary<ResourceInfo, object> _cache = new Dictionary<ResourceInfo, object>();
		private readonly object _loadLock = new object();

		protected AbstractContentManager(Game game, ContentManagerLockMode lockMode)
		{
			Game = game;
			LockMode = lockMode;
			Support = new ContentReaderSupport(game, this, ContentTypeReaderManager.DefaultManager);
		}

		public object Tag { get; set; }

		protected abstract Stream OpenResourceStream(string name);

		protected abstract Task<Stream> OpenResourceStreamAsync(string name);

		public virtual string CombinePath(string path1, string path2) => Path.Combine(path1, path2);

		public Stream OpenStream(string name) => OpenResourceStream(name);

		public Task<Stream> OpenStreamAsync(string name) => OpenResourceStreamAsync(name);

		public T Load<T>(string name) where T : class => Load(new ResourceInfo(typeof(T), name)) as T;

		public async Task<T> LoadAsync<T>(string name) where T : class => await LoadAsync(new ResourceInfo(typeof(T), name)) as T;

		public object Load(Type type, string name) => Load(new ResourceInfo(type, name));

		public Task<object> LoadAsync(Type type, string name) => LoadAsync(new ResourceInfo(type, name));

		public T Load<T>(ResourceInfo resourceInfo) where T : class => Load(resourceInfo) as T;

		public async Task<T> LoadAsync<T>(ResourceInfo resourceInfo) where T : class => await LoadAsync(resourceInfo) as T;

		public object Load(ResourceInfo resourceInfo)
		{
			if (TryGetCached(resourceInfo, out var cached))
				return cached;
			if (LockMode == ContentManagerLockMode.Pessimistic)
			{
				lock (_loadLock)
				{
					if (TryGetCached(resourceInfo, out cached))
						return cached;
					return Store(resourceInfo, ReadResource(resourceInfo));
				}
			}
			return Store(resourceInfo, ReadResource(resourceInfo));
		}

		public async Task<object> LoadAsync(ResourceInfo resourceInfo)
		{
			if (TryGetCached(resourceInfo, out var cached))
				return cached;
			// Async loads never hold the lock across an await; in Pessimistic mode the stored copy
			// still decides.
			return Store(resourceInfo, await ReadResourceAsync(resourceInfo));
		}

		/// <summary>
		/// Reads the resource through the content reader registered for its type, from the stream
		/// of its name; null when there is no such reader or no such stream.
		/// </summary>
		protected virtual object ReadResource(ResourceInfo info)
		{
			var reader = Support.TypeReaderManager.GetReader(info.Type);
			if (reader == null)
				return null;
			using (var stream = OpenResourceStream(info.Name))
			{
				if (stream == null)
					return null;
				return reader.ReadObject(new TypeReaderContext(stream, info, Support), null);
			}
		}

		protected virtual async Task<object> ReadResourceAsync(ResourceInfo info)
		{
			var reader = Support.TypeReaderManager.GetReader(info.Type);
			if (reader == null)
				return null;
			using (var stream = await OpenResourceStreamAsync(info.Name))
			{
				if (stream == null)
					return null;
				return await reader.ReadObjectAsync(new TypeReaderContext(stream, info, Support), null);
			}
		}

		private bool TryGetCached(ResourceInfo info, out object value)
		{
			lock (_cache)
			{
				return _cache.TryGetValue(info, out value);
			}
		}

		private object Store(ResourceInfo info, object value)
		{
			if (value is DisposableResource resource && resource.ResourceInfo == null)
				resource.ResourceInfo = info;
			if (value == null || info.IsCachingDisabled)
				return value;
			lock (_cache)
			{
				if (_cache.TryGetValue(info, out var first))
				{
					// Another load of the same resource finished first: its copy is kept.
					if (!ReferenceEquals(first, value) && value is IDisposable loser)
						loser.Dispose();
					return first;
				}
				_cache.Add(info, value);
			}
			(value as IDisposable).AddReference();
			return value;
		}

		/// <summary>
		/// Lets go of every kept resource; each disposable one is released once.
		/// </summary>
		public virtual void UnLoad()
		{
			List<object> values;
			lock (_cache)
			{
				values = new List<object>(_cache.Values);
				_cache.Clear();
			}
			foreach (var value in values)
				(value as IDisposable).Release();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				UnLoad();
		}
	}
}
