/*
 * Action resource that carries int parameter type codes beside boxed parameter objects, plus a
 * DoOnInterrupt flag.
 */
using Evtero.Utils;

namespace Evtero.Resource.Scene.V3;

public class MethodActionResource : ActionResource
{
	public bool DoOnInterrupt;

	public UnsafeArray<int> ParameterTypes;

	public object[] Parameters;
}
