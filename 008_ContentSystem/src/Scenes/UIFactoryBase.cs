/*
 * Builds UI components from scene files. SceneFactory loads the scene object, optionally
 * initialized, and the IUiControlResolver wraps it, with its node's content manager, into a
 * component that then takes the resource. Create throws when the scene cannot be loaded. TryCreate
 * returns false for a null load but still lets load and Initialize exceptions through.
 */
using Evtero.Components;
using ContentSystem.Resources;
using XLog;

namespace ContentSystem.Scenes
{
	public class UIFactoryBase
	{
		private readonly SceneFactory _sceneFactory;
		private readonly IUiControlResolver _uiControlResolver;

		public UIFactoryBase(SceneFactory sceneFactory, IUiControlResolver uiControlResolver)
		{
			_sceneFactory = sceneFactory;
			_uiControlResolver = uiControlResolver;
		}

		public T CreateAndInitialize<T, TGameComponent>(string path) 
			where T : IDisposableOwner
			where TGameComponent : GameComponent => Create<T, TGameComponent>(path, true);

		public bool TryCreateAndInitialize<T, TGameComponent>(string path, out T component) 
			where T : IDisposableOwner
			where TGameComponent : GameComponent => TryCreate<T, TGameComponent>(path, out component, true);

		public T Create<T, TGameComponent>(string path, bool initialize = false)
			where T : IDisposableOwner
			where TGameComponent : GameComponent
		{
			Log.Trace($"Creating scene '{path}'");
			var resource = _sceneFactory.CreateResource<TGameComponent>(path, initialize);
			if (resource != null)
			{
				// The resource, and with it the node usage taken at load, goes to the resolved
				// component rather than to the scene object.
				var component = _uiControlResolver.Resolve<T>(resource.Value, resource.ContentNode.ContentManager);
				component.AddOwnership(resource);
				return component;
			}

			return default;
		}

		public bool TryCreate<T, TGameComponent>(string path, out T component, bool initialize = false) 
			where T : IDisposableOwner
			where TGameComponent : GameComponent
		{
			Log.Trace($"Creating scene '{path}'");
			if (_sceneFactory.TryCreateResource(path, initialize, out Resource<TGameComponent> resource))
			{
				component = _uiControlResolver.Resolve<T>(resource.Value, resource.ContentNode.ContentManager);
				component.AddOwnership(resource);
				return true;
			}

			component = default;
			return false;
		}

		private static readonly Logger Log = LogManager.Default.GetLogger(nameof(UIFactoryBase)); 

	}
}
