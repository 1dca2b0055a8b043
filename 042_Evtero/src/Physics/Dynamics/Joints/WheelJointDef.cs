using System.Runtime.InteropServices;

namespace Evtero.Physics.Dynamics.Joints
{
	/// <summary>
	///     Wheel joint definition. This requires defining a line of
	///     motion using an axis and an anchor point. The definition uses local
	///     anchor points and a local axis so that the initial configuration
	///     can violate the constraint slightly. The joint translation is zero
	///     when the local anchor points coincide in world space. Using local
	///     anchors and a local axis helps when saving and loading a game.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct WheelJointDef
	{
		/// <summary>
		/// Holds the joint type and the two bodies; Initialize sets BodyA and BodyB here, and
		/// Default sets the type to WheelJoint.
		/// </summary>
		public JointDef Base;

		/// <summary>
		/// The local anchor point on BodyA
		/// </summary>
		public Vector2D LocalAnchorA;

		/// <summary>
		/// The local anchor point on BodyB
		/// </summary>
		public Vector2D LocalAnchorB;

		/// <summary>
		/// The local translation axis in bodyA.
		/// </summary>
		public Vector2D LocalAxisA;

		/// <summary>
		/// Enable/disable the joint motor.
		/// </summary>
		public bool EnableMotor;

		/// <summary>
		/// The maximum motor torque, usually in N-m.
		/// </summary>
		public float MaxMotorTorque;

		/// <summary>
		/// The desired motor speed in radians per second.
		/// </summary>
		public float MotorSpeed;

		/// <summary>
		/// Suspension frequency, zero indicates no suspension
		/// </summary>
		public float FrequencyHz;

		/// <summary>
		/// Suspension damping ratio, one indicates critical damping
		/// </summary>
		public float DampingRatio;

		/// <summary>
		/// The default definition for a WheelJoint.
		/// </summary>
		public static readonly WheelJointDef Default = new WheelJointDef
		{
			Base =
			{
				Type = JointType.WheelJoint,
			},
			LocalAnchorA = Vector2D.Zero,
			LocalAnchorB = Vector2D.Zero,
			LocalAxisA =
			{
				X = 1.0f,
				Y = 0.0f
			},
			EnableMotor = false,
			MaxMotorTorque = 0.0f,
			MotorSpeed = 0.0f,
			FrequencyHz = 2.0f,
			DampingRatio = 0.7f
		};

		/// <summary>
		/// Initialize the bodies, anchors, axis, and reference angle using the world
		/// anchor and world axis.
		/// </summary>
		public void Initialize(Body bA, Body bB, Vector2D anchor, Vector2D axis)
		{
			// Copies the arguments so they can be passed by reference to the overload below; the
			// caller's values are never changed.
			Initialize(bA, bB, ref anchor, ref axis);
		}

		/// <summary>
		/// Initialize the bodies, anchors, axis, and reference angle using the world
		/// anchor and world axis.
		/// </summary>
		public void Initialize(Body bA, Body bB, ref Vector2D anchor, ref Vector2D axis)
		{
			// Both bodies must be non-null, because their transforms are read straight afterwards
			// to convert the world anchor and axis.
			this.Base.BodyA = bA;
			this.Base.BodyB = bB;
			// One world anchor gives two local anchors, so the joint translation is zero in the
			// starting pose.
			LocalAnchorA = this.Base.BodyA.GetLocalPoint(ref anchor);
			LocalAnchorB = this.Base.BodyB.GetLocalPoint(ref anchor);
			// The axis is stored relative to BodyA, so it turns with BodyA rather than staying
			// fixed in world space.
			LocalAxisA = this.Base.BodyA.GetLocalVector(ref axis);
		}
	}
}
