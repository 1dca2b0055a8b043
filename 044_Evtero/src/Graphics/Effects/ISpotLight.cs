namespace Evtero.Graphics.Effects
{
	/// <summary>
	/// Represents spot light.
	/// </summary>
	public interface ISpotLight
	{
		/// <summary>
		/// Sets the cone from position, target, cutoff and exponent.
		/// </summary>
		void SetParameters(ref Matrix4D model, ref Matrix4D view, ref SpotLightParameters light);
	}

	/// <summary>
	/// Parameters of spot light.
	/// </summary>
	public struct SpotLightParameters
	{
		public Vector3D Position;
		/// <summary>
		/// Point the cone aims at; combined with Position it gives the direction.
		/// </summary>
		public Vector3D TargetPosition;
		public ColorF   Color;

		public float ConstantAtt;
		public float LinearAtt;
		public float QuadAtt;
		public float SpotCutoff;
		public float SpotExp;
	}
}
