using Evtero.Physics.Common;

namespace Evtero.Physics.Dynamics
{
	/// <summary> One step's time and iteration counts. </summary>
	public struct TimeStep
	{
		public float dt;
		/// <summary> Inverse time step, zero when dt is zero. </summary>
		public float inv_dt;
		/// <summary> dt times the last step's inverse dt, to scale warm-start impulses. </summary>
		public float dtRatio;
		public int velocityIterations;
		public int positionIterations;
		public bool warmStarting;
	}

	/// <summary> A body's centre of mass and angle while solving. </summary>
	public struct Position
	{
		public Vector2D c;
		public float a;
	}

	/// <summary> A body's linear and angular velocity while solving. </summary>
	public struct Velocity
	{
		public Vector2D v;
		public float w;
	}

	/// <summary> What joints see of an island while solving. </summary>
	public class SolverData
	{
		public TimeStep step;
		public Position[] positions;
		public Velocity[] velocities;
	}

	/// <summary> The impulses a contact applied in the step just solved, one per manifold point. </summary>
	public struct ContactImpulse
	{
		public Array2OfFloat NormalImpulses;
		public Array2OfFloat TangentImpulses;
		public int Count;
	}
}
