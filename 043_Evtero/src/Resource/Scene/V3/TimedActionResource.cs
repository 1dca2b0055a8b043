
/*
 * Action resource that combines a duration, an iteration count and one child referenced by an
 * unsigned ChildIndex.
 */
namespace Evtero.Resource.Scene.V3;

public class TimedActionResource : ActionResource
{
	public int Duration;

	public int Iterations;

	public uint ChildIndex;
}
