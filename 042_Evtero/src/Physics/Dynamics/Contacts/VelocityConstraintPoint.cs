/*
 * Holds a contact point's rA and rB vectors, normal and tangent impulses and masses, and
 * velocityBias; ToString prints only the vectors and impulses.
 */
namespace Evtero.Physics.Dynamics.Contacts
{
	internal struct VelocityConstraintPoint
	{
		public Vector2D rA;
		public Vector2D rB;
		public float normalImpulse;
		public float tangentImpulse;
		public float normalMass;
		public float tangentMass;
		public float velocityBias;

		public override string ToString()
		{
			return "{rA=" + rA + " rB=" + rB + " normalImpulse=" + normalImpulse + " tangentImpulse=" + tangentImpulse + "}";
		}
	}
}
