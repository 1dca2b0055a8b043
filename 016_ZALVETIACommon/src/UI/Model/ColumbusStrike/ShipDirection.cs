namespace ZALVETIA.Common.UI.Model.ColumbusStrike
{
	/// <summary>
	/// Направление корабля.
	/// </summary>
	public enum ShipDirection
	{
		/// <summary>
		/// The implicit values are 0 to 2, so RightDown is the default direction.
		/// </summary>
		RightDown,
		Right,
		RightUp
	}
}
