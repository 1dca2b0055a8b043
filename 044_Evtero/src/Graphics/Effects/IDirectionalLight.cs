namespace Evtero.Graphics.Effects
{
	/// <summary>
	/// Represents directional light.
	/// </summary>
	public interface IDirectionalLight
	{
		/// <summary>
		/// Sets the light direction, colour and eye-space data from model and view.
		/// </summary>
		void SetParameters(ref Matrix4D model, ref Matrix4D view, ref DirectionalLightParameters parameters);
	}


	/// <summary>
	/// Parameters of directional light.
	/// </summary>
	public struct DirectionalLightParameters
	{
		/// <summary>
		/// Direction of the parallel rays.
		/// </summary>
		public Vector3D Direction;
		public ColorF   Color;
	}
}
