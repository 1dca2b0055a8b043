/*
 * Creates scene components from resources loaded by a ResourceFactory, optionally calling
 * Initialize. The Try methods return false when the load yields null; the others throw
 * ContentException. The public methods hand the resource to the scene's AddOwnership, so the node
 * usage travels with the scene.
 */
using Evtero.Components;
using ContentSystem.Resources;

namespace ContentSystem.Scenes
{
	public class SceneFactory
	{
		private readonly ResourceFactory _resourceFactory;

		public SceneFactory(ResourceFactory resourceFactory)
		{
			_resourceFactory = resourceFactory;
		}

		public bool TryCreateAndInitialize<T>(string path, out T scene)
			where T : GameComponent => TryCreate(path, true, out scene);

		public T CreateAndInitialize<T>(string path) 
			where T : GameComponent => Create<T>(path, true);

		public T Create<T>(string path, bool initialize) 
			where T : GameComponent
		{
			if (TryCreate(path, initialize, out T result))
				return result;
			throw new ContentException($"Could not load scene '{path}'");
		}

		public bool TryCreate<T>(string path, bool initialize, out T scene) 
			where T : GameComponent
		{
			scene = default;
			if (TryCreateResource(path, initialize, out Resource<T> res))
			{
				scene = res.Value;
				scene.AddOwnership(res);
				return true;
			}

			return false;
		}

		internal Resource<T> CreateResource<T>(string path, bool initialize)
			where T : GameComponent
		{
			if (TryCreateResource(path, initialize, out Resource<T> result))
				return result;
			throw new ContentException($"Could not load scene '{path}'");
		}

		internal virtual bool TryCreateResource<T>(string path, bool initialize, out Resource<T> res)
			where T : GameComponent
		{
			res = _resourceFactory.LoadResource<T>(path);
			if (initialize)
			{
				try
				{
					res?.Value.Initialize();
				}
				catch
				{
					// Releases the node usage taken by the load before rethrowing. res is non-null
					// here, since the null-conditional call skips Initialize when it is null.
					res.Dispose();
					throw;
				}
			}

			return res != null;
		}
	}
}
