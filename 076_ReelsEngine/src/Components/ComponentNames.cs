/*
 * Holds the names of the components reel entities carry, so systems that read and write the same
 * component agree on one string key. As constants, their values are copied into each assembly that
 * uses them when it is built.
 */
namespace ReelsEngine.Components
{
	/// <summary>
	/// Names of the entity components the reel systems share; the engine gives each its slot.
	/// </summary>
	public static class ComponentNames
	{
		/// <summary>
		/// Each value is spelled the same as its field's name, so as long as field names stay
		/// distinct no two components share a key.
		/// </summary>
		public const string AccelerationInterpolate = "AccelerationInterpolate";
		public const string AfterBraking = "AfterBraking";
		public const string BrakingCalculationInfo = "BrakingCalculationInfo";
		public const string BrakingInterpolate = "BrakingInterpolate";
		public const string Cached = "Cached";
		public const string CalculationReadyFlag = "CalculationReadyFlag";
		public const string DrawableIndex = "DrawableIndex";
		public const string DrawAnimation = "DrawAnimation";
		public const string EnumerationIndex = "EnumerationIndex";
		public const string FinalEnumerationIndex = "FinalEnumerationIndex";
		public const string FinalPosition = "FinalPosition";
		public const string LineIndex = "LineIndex";
		public const string MaxVelocity = "MaxVelocity";
		public const string NudgeCalculationInfo = "NudgeCalculationInfo";
		public const string Position = "Position";
		public const string PositionInReel = "PositionInReel";
		public const string ProcessAnimation = "ProcessAnimation";
		public const string ReelIndex = "ReelIndex";
		public const string RelocatedFlag = "RelocatedFlag";
		public const string Velocity = "Velocity";
		public const string Visible = "Visible";
	}
}
