
/*
 * Action resource with a duration, an Edge byte and an Active flag, all plain fields.
 */
namespace Evtero.Resource.Scene.V3;

public class HitTesterActionResource : ActionResource
{
	public int Duration;

	public byte Edge;

	public bool Active;
}
