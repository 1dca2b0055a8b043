namespace Evtero.Utils
{
	/// <summary>
	/// The bar strategies by name, as their index in BarStrategyCollection.
	/// </summary>
	public enum BarStrategies
	{
		Fixed = BarStrategyCollection.FixedStrategy,
		Proportional = BarStrategyCollection.ProportionalStrategy,
		// The name the V3 scroll bars use for the thumb whose size is held fixed.
		Blocked = Fixed
	}
}
