
/*
 * Action resource that describes a named Spine animation by track, duration, mix duration, delay
 * and looping.
 */
namespace Evtero.Resource.Scene.V3;

public class SpineAnimationActionResource : ActionResource
{
	public string Name;

	public int Duration;

	public int Track;

	public int MixDuration;

	public int Delay;

	public bool Loop;
}
