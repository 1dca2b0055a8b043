namespace Evtero.Models
{
	/// <summary>
	/// Moddel DirectionalLight.
	/// </summary>
	public class DirectionalLightModel : AbstractLightModel
	{
		/// <summary>
		/// Direction light parameters.
		/// </summary>
		public Graphics.Effects.DirectionalLightParameters Parameters;

		/// <summary>
		/// Empty public constructor for serialization.
		/// </summary>
		public DirectionalLightModel() : base(IntType)
		{
			// Defaults are set in the constructor so a new light points backward and is white; a
			// serializer that fills fields after construction overwrites them.
			Parameters.Direction = Vector3D.Backward;
			Parameters.Color = ColorF.White;
		}

		/// <summary>
		/// Read once from the default registrator when the class is first used, before the
		/// constructor passes it to the base.
		/// </summary>
		public static readonly int IntType = ModelsRegistrator3D.DefaultModelsRegistrator.DirectionLightModelIntType;
	}

}
