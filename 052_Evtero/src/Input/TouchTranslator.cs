/*
 * Maps screen points into CoordinateSystem through ViewPort.ProjectionVector, writing the result
 * back into the same vector. The public fields are read on every call, so changing them affects
 * the next touch.
 */
using Evtero.Graphics;


namespace Evtero.Input
{
	public class TouchTranslator : AbstractTouchTranslator
	{
		public RectangleF CoordinateSystem;
		public ViewPort ViewPort;


		public TouchTranslator(ITouchPanel touchPanel, RectangleF coordinateSystem, ViewPort viewPort) : base(touchPanel)
		{
			CoordinateSystem = coordinateSystem;
			ViewPort = viewPort;
		}

		protected override Point TranslatePoint(Point point)
		{
			var v = new Vector2D();

			Vector2D.FromPoint(ref point, out v);

			ViewPort.ProjectionVector(ref v, ref CoordinateSystem, ref ViewPort, ref v);

			Point.FromVector(ref v, out point);

			return point;
		}
	}
}
