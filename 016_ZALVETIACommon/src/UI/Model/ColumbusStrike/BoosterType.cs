namespace ZALVETIA.Common.UI.Model.ColumbusStrike
{
	/// <summary>
	/// Тип бустера.
	/// </summary>
	public enum BoosterType
	{
		/// <summary>
		/// None is the default value, meaning no booster is selected.
		/// </summary>
		None,
		/// <summary>
		///  Замораживает всё поле на 10 сек.
		/// </summary>
		TimeFreeze,
		/// <summary>
		///  При выборе любой точки будут взорваны все клетки по периметру в 3 блока.
		/// </summary>
		MegaBomb
	}
}
