namespace Evtero.Models
{
	/// <summary>
	/// Model Material.
	/// </summary>
	/// <see cref="Graphics.Material"/>
	public class MaterialModel : AbstractModel
	{
		/// <summary>
		/// Value material.
		/// </summary>
		public Graphics.Material Material;

		/// <summary>
		/// Empty public constructor for serialization.
		/// </summary>
		public MaterialModel()
		{
		}

		/// <summary>
		/// Fixed for the process lifetime, taken from the default registrator on first use.
		/// </summary>
		public static readonly int IntType = ModelsRegistrator3D.DefaultModelsRegistrator.MaterialModelTypeInt;
	}
}
