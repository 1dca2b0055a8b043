namespace Evtero.Graphics.Effects
{
	/// <summary>
	/// Represents point light.
	/// </summary>
	public interface IPointLight
	{
		/// <summary>
		/// Sets position, colour and attenuation from model and view.
		/// </summary>
		void SetParameters(ref Matrix4D model, ref Matrix4D view, ref PointLightParameters light);
	}

	/// <summary>
	/// Parameters of point light.
	/// </summary>
	public struct PointLightParameters
	{
		/// <summary>
		/// Position of the light.
		/// </summary>
		public Vector3D Position;
		public ColorF   Color;

		public float ConstantAtt;
		public float LinearAtt;
		public float QuadAtt;
	}
}
