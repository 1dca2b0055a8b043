/*
 * Holds a float time and a float duration, with no behavior.
 */
namespace Evtero.Resource.Scene.V1
{
	public class VideoAnimation
	{
		#region Properties
		public float Time { get; set; }
		public float Duration { get; set; }
		#endregion

		#region Construct
		public VideoAnimation()
		{
		}
		#endregion
	}
}
