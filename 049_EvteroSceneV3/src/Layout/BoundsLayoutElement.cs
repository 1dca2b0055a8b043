/*
 * A stretch layout element that reports the attached node's BoundingRect size as its real size, or
 * an empty size with no node. When its rect changes, it copies that rectangle's position into the
 * transform origin.
 */
using Evtero.Layouts;

namespace Evtero.Scene.V3.Layout
{
	public class BoundsLayoutElement : StretchLayoutElement
	{
		private Rectangle _bounds;

		public AbstractNode Node;

		protected override void GetRealSize(out SizeF sizeF)
		{
			if (Node != null)
			{
				Rectangle.ToSizeF(ref Node.BoundingRect, out sizeF);
			}
			else
			{
				sizeF = SizeF.Empty;
			}
		}

		protected override void GetPrefferedSize(out SizeF sizeF)
		{
			base.GetPrefferedSize(out sizeF);
			// A change in the node's bounds is cached and triggers the base Reset; the size
			// returned by this call was read before that reset.
			if (Node != null && !Rectangle.Equals(ref _bounds, ref Node.BoundingRect))
			{
				_bounds = Node.BoundingRect;
				base.Reset();
			}
		}

		protected override void OnElementRectChanged()
		{
			if (Node != null)
			{
				Rectangle.GetPosition(ref Node.BoundingRect, out base.TransformModel.WorldTransform.Origin);
			}
			base.OnElementRectChanged();
		}
	}
}
