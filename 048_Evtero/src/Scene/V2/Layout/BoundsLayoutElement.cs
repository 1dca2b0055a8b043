/*
 * Sizes a stretch layout element from a SceneObject's BoundingRect and reports an empty size when
 * no object is attached. When the element rect changes, it copies the rect's position into the
 * transform origin.
 */
using Evtero.Layouts;
using Rectangle = Evtero.Rectangle;
using Evtero.Renderers;

namespace Evtero.Scene.V2.Layout
{
	public class BoundsLayoutElement : StretchLayoutElement
	{
		private Rectangle _bounds;

		public SceneObject SceneObject;

		protected override void GetRealSize(out SizeF sizeF)
		{
			if (SceneObject != null)
			{
				Rectangle.ToSizeF(ref SceneObject.BoundingRect, out sizeF);
			}
			else
			{
				sizeF = Evtero.SizeF.Empty;
			}
		}

		protected override void GetPrefferedSize(out SizeF sizeF)
		{
			base.GetPrefferedSize(out sizeF);

			// Reset runs only when the bounds differ from the cached copy, so it happens once per
			// change rather than on every query.
			if (SceneObject != null && !Rectangle.Equals(ref _bounds, ref SceneObject.BoundingRect))
			{
				_bounds = SceneObject.BoundingRect;
				Reset();
			}
		}

		protected override void OnElementRectChanged()
		{
			if (SceneObject != null)
			{
				Rectangle.GetPosition(ref SceneObject.BoundingRect, out TransformModel.WorldTransform.Origin);
			}
			base.OnElementRectChanged();
		}
	}
}
