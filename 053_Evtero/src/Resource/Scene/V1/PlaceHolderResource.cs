/*
 * Carries the layout, transform, color, touch and effect settings shared by the placed scene
 * object descriptions. The sprite, text, video, particle and widget descriptions all derive from
 * it.
 */
namespace Evtero.Resource.Scene.V1
{
	public class PlaceHolderResource : SceneObjectResource
	{
		/// <summary>
		/// Size is kept apart from TouchArea, so the touchable rectangle can differ from the drawn
		/// size.
		/// </summary>
		public Size Size { get; set; }
		public string Parent { get; set; }
		public bool Visible { get; set; }
		public int DrawingOrder { get; set; }
		public Vector2D Position { get; set; }
		public Evtero.Renderers.HAlignment HorizontalPositionAlignment { get; set; }
		public Evtero.Renderers.VAlignment VerticalPositionAlignment { get; set; }
		public Vector2D Scale { get; set; }
		public Vector2D Origin { get; set; }
		public float Angle { get; set; }
		public Vector2D Skew { get; set; }
		public Color Color { get; set; }
		public float Brightness { get; set; }
		public float Contrast { get; set; }
		public float Saturation { get; set; }
		public float Hue { get; set; }
		public Rectangle TouchArea { get; set; }
		public string Effect { get; set; }
		public string[] GpuStates { get; set; }
		public string Animation { get; set; }
	}
}
