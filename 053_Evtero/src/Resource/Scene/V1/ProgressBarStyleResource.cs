/*
 * Describes a progress bar style through three colors, and carries a scene object Id like the
 * other descriptions.
 */
namespace Evtero.Resource.Scene.V1
{
	public class ProgressBarStyleResource : SceneObjectResource
	{
		#region Properties
		public Color MinColor { get; set; }
		public Color MiddleColor { get; set; }
		public Color MaxColor { get; set; }
		#endregion

		#region Construct
		public ProgressBarStyleResource()
		{
		}
		#endregion
	}
}
