/*
 * Declares a contract that exposes a component's property map, method map and component map.
 */
namespace Evtero.Components
{
	public interface IReflectComponent
	{
		PropertyMap GetPropertyMap();

		MethodMap GetMethodMap();

		ComponentMap GetComponentMap();
	}
}
