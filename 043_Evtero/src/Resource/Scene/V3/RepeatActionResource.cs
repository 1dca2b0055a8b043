
/*
 * Action resource with an iteration count and one child referenced by an unsigned ChildIndex.
 */
namespace Evtero.Resource.Scene.V3;

public class RepeatActionResource : ActionResource
{
	public int Iterations;

	public uint ChildIndex;
}
