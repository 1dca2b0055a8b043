namespace MinigameEngine.Infrastructure.Executor.Container
{
	/// <summary>
	/// A property an execute step sets: its value, which may name message values in curly braces,
	/// and the format the value is written with.
	/// </summary>
	public class ComponentProperty
	{
		public string Value { get; set; }

		public string DataFormat { get; set; }
	}
}
