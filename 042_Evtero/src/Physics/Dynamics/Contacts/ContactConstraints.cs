using Evtero.Physics.Collision;
using Evtero.Physics.Common;

namespace Evtero.Physics.Dynamics.Contacts
{
	/// <summary> What the position solver needs of one contact, copied out at the start of a step. </summary>
	internal struct ContactPositionConstraint
	{
		public Array2<Vector2D> localPoints;
		public Vector2D localNormal;
		public Vector2D localPoint;
		public int indexA;
		public int indexB;
		public float invMassA, invMassB;
		public Vector2D localCenterA, localCenterB;
		public float invIA, invIB;
		public ManifoldType type;
		public float radiusA, radiusB;
		public int pointCount;
	}

	/// <summary> What the velocity solver needs of one contact, with its points' masses and impulses. </summary>
	internal struct ContactVelocityConstraint
	{
		public Array2OfVelocityConstraintPoint points;
		public Vector2D normal;
		public Mat22 normalMass;
		public Mat22 K;
		public int indexA;
		public int indexB;
		public float invMassA, invMassB;
		public float invIA, invIB;
		public float friction;
		public float restitution;
		public float tangentSpeed;
		public int pointCount;
		public int contactIndex;
	}
}
