/*
 * Ship sizes with upper-case Value strings; codes are implicit, 0 to 2.
 */
using Evtero.Ext;

namespace ZALVETIA.Common.UI.Model.ColumbusStrike
{
	/// <summary>
	/// Тип корабля.
	/// </summary>
	public enum ShipType
	{
		[Value("SMALL")] Small,
		[Value("MEDIUM")] Medium,
		[Value("LARGE")] Large
	}
}
