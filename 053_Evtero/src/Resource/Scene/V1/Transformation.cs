/*
 * Holds one timed value of type T together with a previous and a next control point.
 */
namespace Evtero.Resource.Scene.V1
{
	public class Transformation<T>
	{
		#region Properties
		public float Time { get; set; }
		public T value { get; set; }
		public T PreviousControlPoint { get; set; }
		public T NextControlPoint { get; set; }
		#endregion

		#region Construct
		public Transformation()
		{
		}
		#endregion
	}
}
