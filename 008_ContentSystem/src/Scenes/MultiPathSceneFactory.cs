/*
 * Tries each path the resolver yields, in order, and returns the first scene that loads. An
 * exception from any candidate stops the search and propagates, and an empty sequence gives false.
 */
namespace ContentSystem.Scenes
{
	public class MultiPathSceneFactory : SceneFactory
	{
		private readonly IMultiPathResolver _multiPathResolver;

		public MultiPathSceneFactory(Resources.ResourceFactory resourceFactory,
			IMultiPathResolver multiPathResolver)
			: base(resourceFactory)
		{
			_multiPathResolver = multiPathResolver;
		}

		internal override bool TryCreateResource<T>(string path, bool initialize, out Resources.Resource<T> res)
		{
			foreach (var currentPath in _multiPathResolver.Resolve(path))
			{
				if (base.TryCreateResource<T>(currentPath, initialize, out res))
					return true;
			}

			res = null;
			return false;
		}
	}
}
