
/*
 * Action resource that carries only an int duration, with no behaviour of its own.
 */
namespace Evtero.Resource.Scene.V3;

public class EmptyActionResource : ActionResource
{
	public int Duration;
}
