/*
 * Describes a solid circle whose centre, Position, sits in the body's frame. Each method that
 * needs world coordinates first maps Position through the transform: ComputeAABB pads the mapped
 * centre by Radius on every side, and RayCast solves a quadratic for the first crossing.
 * ComputeMass works in the local frame without any transform.
 */
using Evtero.Physics.Common;

namespace Evtero.Physics.Collision.Shapes
{
	/// <summary> A solid circle around Position. </summary>
	public class CircleShape : Shape
	{
		public Vector2D Position;

		public CircleShape() : base(ShapeType.Circle, 0.0f)
		{
			Position = Vector2D.Zero;
		}

		public override Shape Clone()
		{
			return new CircleShape { Radius = Radius, Position = Position };
		}

		public override int GetChildCount() { return 1; }

		public override void ComputeAABB(out AABB aabb, ref Transform2D xf, int childIndex)
		{
			Vector2D p = MathUtils.Mul(xf, Position);
			aabb.LowerBound = new Vector2D(p.X - Radius, p.Y - Radius);
			aabb.UpperBound = new Vector2D(p.X + Radius, p.Y + Radius);
		}

		public override bool RayCast(out RayCastOutput output, ref RayCastInput input, ref Transform2D xf, int childIndex)
		{
			output = default(RayCastOutput);
			Vector2D position = MathUtils.Mul(xf, Position);
			Vector2D s = input.P1 - position;
			// b is the squared distance from the ray start to the centre minus radius squared, so
			// it is negative when P1 lies inside the circle.
			float b = MathUtils.Dot(s, s) - Radius * Radius;

			// Solve |s + t * r| = radius for the smaller t.
			Vector2D r = input.P2 - input.P1;
			float c = MathUtils.Dot(s, r);
			float rr = MathUtils.Dot(r, r);
			// sigma is the discriminant: a negative value means the line misses, and an rr below
			// Epsilon means the ray has almost no length.
			float sigma = c * c - rr * b;
			if (sigma < 0.0f || rr < Settings.Epsilon)
			{
				return false;
			}
			float a = -(c + (float)System.Math.Sqrt(sigma));
			// a is still scaled by rr, so it is checked against MaxFraction * rr before dividing.
			// A start inside the circle makes a negative and gives no hit. Example: radius 1 at
			// the origin, P1 (-3,0), P2 (3,0): c is -18, rr is 36, sigma is 36, a is 12, so the
			// fraction is 1/3, the point (-1,0).
			if (0.0f <= a && a <= input.MaxFraction * rr)
			{
				a /= rr;
				output.Fraction = a;
				output.Normal = s + a * r;
				MathUtils.Normalize(ref output.Normal);
				return true;
			}
			return false;
		}

		public override void ComputeMass(out MassData massData, float density)
		{
			massData.Mass = density * Settings.Pi * Radius * Radius;
			massData.Center = Position;
			// Inertia about the local origin.
			massData.I = massData.Mass * (0.5f * Radius * Radius + MathUtils.Dot(Position, Position));
		}
	}
}
