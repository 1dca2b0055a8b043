/*
 * Loads assets through an IContentProvider. The folder part of a path selects the content node,
 * and the file name is passed to that node's manager. Each call takes one node usage. Plain Load
 * and OpenStream give it back at once, while LoadResource keeps it inside the returned Resource,
 * so the node stays in use until the resource is disposed.
 */
using System.IO;
using XLog;
using Evtero.Content;
using Evtero.Components;
using ContentSystem.Scenes;

namespace ContentSystem.Resources
{
	public class ResourceFactory
	{
		protected readonly IContentProvider ContentProvider;
		private static readonly Logger Log = LogManager.Default.GetLogger(nameof(ResourceFactory));

		public ResourceFactory(IContentProvider contentProvider)
		{
			ContentProvider = contentProvider;
		}

		public T Load<T>(string path)
		{
			var contentNode = GetContentNode(path);
			object loaded;
			try
			{
				loaded = contentNode.ContentManager.Load(typeof(T), Path.GetFileName(path));
			}
			finally
			{
				// Released whether or not Load throws.
				contentNode.Free();
			}
			return (T) loaded;
		}

		public T Load<T>(string path, IDisposableOwner owner)
		{
			var resource = LoadResource<T>(path);
			if (resource != null)
			{
				owner.AddOwnership(resource);
				return resource.Value;
			}

			return default;
		}

		public T Load<T>(string path, GameComponent owner)
		{
			var resource = LoadResource<T>(path);
			if (resource != null)
			{
				owner.AddOwnership(resource);
				return resource.Value;
			}

			return default;
		}

		public Stream OpenStream(string path)
		{
			var contentNode = GetContentNode(path);
			Stream stream;
			try
			{
				stream= contentNode.ContentManager.OpenStream(Path.GetFileName(path));
			}
			finally
			{
				// The usage is released before the stream is returned, so nothing here keeps the
				// node in use while the stream is open.
				contentNode.Free();
			}
			return stream;
		}

		internal Resource<T> LoadResource<T>(string path)
		{
			var contentNode = GetContentNode(path);
			object value;
			try
			{
				value = contentNode.ContentManager.Load(typeof(T), Path.GetFileName(path));
			}
			catch (System.Exception e)
			{
				Log.Warn($"Exception with path: {path} and ContentManagerTag: {contentNode.ContentManager.Tag}", e);
				contentNode.Free();
				throw;
			}
			// A null load releases the usage and returns null, which the owner overloads turn into
			// default.
			if (value == null)
			{
				contentNode.Free();
				return null;
			}
			return new Resource<T>((T) value, contentNode);
		}

		protected virtual ContentNode GetContentNode(string path) 
			=> ContentProvider.Get(PathUtils.GetFolderPath(path));
	}
}
