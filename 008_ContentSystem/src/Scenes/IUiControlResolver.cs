/*
 * Turns a loaded scene object and its content manager into a typed UI control.
 */
using Evtero.Components;
using Evtero.Content;

namespace ContentSystem.Scenes
{
	public interface IUiControlResolver
	{
		T Resolve<T>(GameComponent sceneObject, IHierarchicContentManager contentManager);
	}
}
