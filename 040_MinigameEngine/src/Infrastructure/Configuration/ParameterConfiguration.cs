namespace MinigameEngine.Infrastructure.Configuration
{
	/// <summary>
	/// A named value put in every round message; the value may name message values in curly
	/// braces ("{TotalWin}") and be formatted by DataFormat.
	/// </summary>
	public class ParameterConfiguration
	{
		public ParameterConfiguration(string name, string value, string dataFormat = null)
		{
			Name = name;
			Value = value;
			DataFormat = dataFormat;
		}

		public string Name { get; private set; }

		public string Value { get; private set; }

		public string DataFormat { get; private set; }
	}
}
