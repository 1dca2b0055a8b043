/*
 * Maps a swipe direction from screen space into a node's local space. The direction becomes a unit
 * vector, is multiplied by the inverse world transform, and is then replaced by the dominant axis
 * of the result. A None direction and a transform with determinant zero return the direction
 * unchanged. Every path returns a new SwipeEvent with the same Touch.
 */
namespace Evtero.Ext
{
    using Evtero.Events;
    using Evtero.Input;
    using Evtero.Models;

    public static class TouchEventExtensions
    {
        public static SwipeEvent ApplyTransformModel(this SwipeEvent @event, TransformModel transformModel)
        {
            SwipeDirection direction = @event.Direction;
            if (direction == SwipeDirection.None)
            {
                return new SwipeEvent(@event.Touch, direction);
            }
            Matrix2D transform = transformModel.WorldTransform.Transform;
            float det = Matrix2D.Determinant(in transform);
            // A zero determinant means the matrix cannot be inverted, so the swipe is passed
            // through untransformed.
            if (det == 0f)
            {
                return new SwipeEvent(@event.Touch, direction);
            }
            float directionX = 0f;
            float directionY = 0f;
            switch (direction)
            {
                case SwipeDirection.Right:
                    directionX = 1f;
                    break;

                case SwipeDirection.Left:
                    directionX = -1f;
                    break;

                case SwipeDirection.Down:
                    // Positive Y here means Down and negative Y means Up.
                    directionY = 1f;
                    break;

                case SwipeDirection.Up:
                    directionY = -1f;
                    break;
            }
            Vector2D directionVector = new Vector2D(directionX, directionY);
            Matrix2D worldTransform = transformModel.WorldTransform.Transform;
            Matrix2D inverseTransform = default(Matrix2D);
            Matrix2D.Invert(det, in worldTransform, out inverseTransform);
            Matrix2D.Multiply(ref inverseTransform, ref directionVector, out directionVector);
            float absX = (directionVector.X < 0f) ? -directionVector.X : directionVector.X;
            float absY = (directionVector.Y < 0f) ? -directionVector.Y : directionVector.Y;
            // With a pure X-mirror transform, Right (1, 0) becomes (-1, 0), so X dominates and the
            // result is Left.
            if (absX > absY)
            {
                if (directionVector.X > 0f)
                {
                    direction = SwipeDirection.Right;
                }
                else if (directionVector.X < 0f)
                {
                    direction = SwipeDirection.Left;
                }
            }
            else if (absX < absY)
            {
                if (directionVector.Y > 0f)
                {
                    direction = SwipeDirection.Down;
                }
                else if (directionVector.Y < 0f)
                {
                    direction = SwipeDirection.Up;
                }
            }
            else
            {
                // Exact ties, such as equal components after a 45-degree rotation, give None.
                direction = SwipeDirection.None;
            }
            return new SwipeEvent(@event.Touch, direction);
        }
    }
}
