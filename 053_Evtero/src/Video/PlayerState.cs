/*
 * Playback state of a video player; Stopped is first and so is the default.
 */
namespace Evtero.Video
{
	public enum PlayerState
	{
		Stopped,
		Playing
	}
}
