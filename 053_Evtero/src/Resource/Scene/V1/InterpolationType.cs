/*
 * Interpolation modes; None is first and so is the default value.
 */
namespace Evtero.Resource.Scene.V1
{
	public enum InterpolationType
	{
        None,
		Linear,
		Cubic,
		Bezier,
	}
}
