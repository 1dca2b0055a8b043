namespace Evtero.Graphics
{
	/// <summary>
	/// Default parameters for running 3D program.
	/// </summary>
	public struct Default3DParameters
	{
		/// <summary>
		/// Sent to the program as raw bytes, so field order and layout must match what the program
		/// reads.
		/// </summary>
		public MveParameters MveParameters;

		public Vector3D Position;
		public Vector3D Direction;
		public ColorF   Color;

		public float ConstantAtt;
		public float LinearAtt;
		public float QuadAtt;

		public float SpotCutoff;
		public float SpotExp;

		public MaterialParameters Material;
	}
}
