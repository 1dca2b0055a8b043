/*
 * Describes a progress bar widget: a sprite and a font by name, a display format, and an integer
 * Min to Max range with a current Value.
 */
namespace Evtero.Resource.Scene.V1
{
	public class ProgressBarResource : WidgetResource
	{
		#region Properties
		public string SpriteName { get; set; }
		public string FontName { get; set; }
		public string Format { get; set; }
		public int Min { get; set; }
		public int Max { get; set; }
		public int Value { get; set; }
		#endregion

		#region Construct
		public ProgressBarResource()
		{

		}
		#endregion
	}
}
