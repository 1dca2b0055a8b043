namespace Evtero.Ext
{
    using Evtero.Events;
    using Evtero.Input;
    using Evtero.Models;

    public static class TouchEventExtensions
    {
        /// <summary>
        /// Maps a screen swipe direction into the local space of transformModel and picks the
        /// dominant axis.
        /// </summary>
        public static SwipeEvent ApplyTransformModel(this SwipeEvent @event, TransformModel transformModel)
        {
            SwipeDirection direction = @event.Direction;
            if (direction == SwipeDirection.None)
            {
                return new SwipeEvent(@event.Touch, direction);
            }
            Matrix2D transform = transformModel.WorldTransform.Transform;
            float det = Matrix2D.Determinant(in transform);
            // A singular transform cannot be inverted, so the direction is kept unchanged.
            if (det == 0f)
            {
                return new SwipeEvent(@event.Touch, direction);
            }
            float num2 = 0f;
            float num3 = 0f;
            switch (direction)
            {
                case SwipeDirection.Right:
                    num2 = 1f;
                    break;

                case SwipeDirection.Left:
                    num2 = -1f;
                    break;

                case SwipeDirection.Down:
                    num3 = 1f;
                    break;

                case SwipeDirection.Up:
                    num3 = -1f;
                    break;
            }
            Vector2D xd = new Vector2D(num2, num3);
            Matrix2D xd2 = transformModel.WorldTransform.Transform;
            Matrix2D xd3 = default(Matrix2D);
            // Example: a world transform mirrored on X turns Right into Left.
            Matrix2D.Invert(det, in xd2, out xd3);
            Matrix2D.Multiply(ref xd3, ref xd, out xd);
            float num4 = (xd.X < 0f) ? -xd.X : xd.X;
            float num5 = (xd.Y < 0f) ? -xd.Y : xd.Y;
            if (num4 > num5)
            {
                if (xd.X > 0f)
                {
                    direction = SwipeDirection.Right;
                }
                else if (xd.X < 0f)
                {
                    direction = SwipeDirection.Left;
                }
            }
            else if (num4 < num5)
            {
                if (xd.Y > 0f)
                {
                    direction = SwipeDirection.Down;
                }
                else if (xd.Y < 0f)
                {
                    direction = SwipeDirection.Up;
                }
            }
            else
            {
                direction = SwipeDirection.None;
            }
            return new SwipeEvent(@event.Touch, direction);
        }
    }
}
