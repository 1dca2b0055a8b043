namespace Evtero.Models
{
	/// <summary>
	/// Model SpotLight.
	/// </summary>
	public class SpotLightModel : AbstractLightModel
	{
		/// <summary>
		/// Paramateres light. See Graphics.Effects.SpotLightParameters.
		/// </summary>
		public Evtero.Graphics.Effects.SpotLightParameters Parameters;

		/// <summary>
		/// Empty public constructor for serialization.
		/// </summary>
		public SpotLightModel() : base(IntType)
		{
			// Only the color gets a default; every other spot parameter keeps its type's default
			// value.
			Parameters.Color = ColorF.White;
		}

		public static readonly int IntType = ModelsRegistrator3D.DefaultModelsRegistrator.SpotLightModelIntType;
	}
}
